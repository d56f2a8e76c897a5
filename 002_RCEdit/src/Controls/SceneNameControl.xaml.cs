/*
 * Lays out a scene-name row holding a state item, a name text box and a close button. On resize,
 * the name box is stretched to fill the leftover width. Tab moves focus along the panel's
 * children, and KeepFocus records whether focus moved to the next child.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RCEdit.Controls {
	public partial class SceneNameControl : UserControl {
		
		public SceneNameControl() {
			// Required to initialize variables
			InitializeComponent();
			this.SizeChanged += new SizeChangedEventHandler(SceneNameControl_SizeChanged);
			this.KeyDown += new KeyEventHandler(SceneNameControl_KeyDown);
		}

		/// <summary>
		/// Acts only on Tab while a panel child holds focus; if none does, KeepFocus keeps its
		/// previous value. Tabbing from the last child, or toward a non-focusable next one, sets it
		/// false.
		/// </summary>
		void SceneNameControl_KeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Tab) {
				for (int i = 0; i < sceneNamePannel.Children.Count; i++) {
					if (sceneNamePannel.Children[i].IsFocused) {
						if (i + 1 < sceneNamePannel.Children.Count) {
							if (sceneNamePannel.Children[i+1].Focusable) {
								sceneNamePannel.Children[i + 1].Focus();
								KeepFocus = true;
								break;
							} else {
								KeepFocus = false;
							}
						} else {
							KeepFocus = false;
						}
					}
				}
			}
		}

		private bool keepFocus;
		public bool KeepFocus {
			get { return keepFocus; }
			set { keepFocus = value; }
		}

		void SceneNameControl_SizeChanged(object sender, SizeChangedEventArgs e) {
			// The name box gets whatever width the state item and close button leave; e.g. 300
			// wide with 40 and 24 gives 236. A control narrower than both leaves it no width.
			SceneName.Width = Math.Max(0, e.NewSize.Width - sceneStateItem.Width - CloseSceneButton.Width);
		}

		#region Component Properties
		public StateItemControl sceneStateItem {
			get {
				return sceneState;
			}
		}
		/// <summary>
		/// The setter only swaps the field, so the resize handler then sizes whichever box it
		/// holds.
		/// </summary>
		public TextBox SceneName {
			get {
				return sceneName;
			}
			set {
				sceneName = value;
			}
		}
		public Button CloseSceneButton {
			get {
				return this.closeSceneButton;
			}
		}
		#endregion

	}
}
