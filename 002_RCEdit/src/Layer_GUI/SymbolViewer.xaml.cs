/*
 * Lists the active skin's symbols and lets the user drag the selected one out as a copy. Mouse
 * down sets a flag; a later move with a selection starts the drag, and mouse up or the drag's end
 * clears both flags and releases mouse capture.
 */
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RCEdit.Layer_GUI
{
	/// <summary>
	/// Interaction logic for SymbolViewer.xaml
	/// </summary>
	public partial class SymbolViewer : UserControl
	{
		bool _isDown;
		bool _isDragging;

		public SymbolViewer()
		{
			InitializeComponent();
		}

		void DragStarted(DependencyObject source, object rawData)
		{
			_isDragging = true;

			//The Mouse Up event of the ListView is never raised :(
			DataObject dataObject = new DataObject(rawData);
			DragDrop.DoDragDrop(source, dataObject, DragDropEffects.Copy);
			// DoDragDrop blocks until the drop completes or is cancelled, so the flags are reset
			// here.
			DragFinished(false);
		}

		void DragFinished(bool cancelled)
		{
			Mouse.Capture(null);
			_isDragging = false;
			_isDown = false;
		}

		void SymbolsView_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			if(_isDown)
			{
				DragFinished(false);
			}
		}

		void SymbolsView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			_isDown = true;
		}

		void SymbolsView_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if(_isDown)
			{
				if(!_isDragging)
				{
					if(SymbolsView.SelectedItem != null)
					{
						DragStarted(SymbolsView, SymbolsView.SelectedItem);
					}
				}
			}
		}

		void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Binds only once, and only when a skin is active.
			if(SymbolsView.ItemsSource == null && null != RCEdit.Core.Project.ActiveProject.ActiveSkin)
			{
				SymbolsView.ItemsSource = RCEdit.Core.Project.ActiveProject.ActiveSkin.Symbols;
			}
		}
	}
}
