/*
 * Shows generation errors in a grid: assigning Errors stores the handler and binds it as the
 * grid's data source.
 */
using System.Windows;
using System.Windows.Controls;
using RCEdit.Core;
using Infragistics.Windows.DataPresenter;

namespace RCEdit.Controls
{
	/// <summary>
	/// Interaction logic for ErrorList.xaml
	/// </summary>
	public partial class ErrorList : UserControl
	{
		private GenerationErrorHandler _Errors;
		public ErrorList()
		{
			this.InitializeComponent();
		}

		public GenerationErrorHandler Errors
		{
			get { return _Errors; }
			set
			{
				_Errors = value;
				// Rebinding on each assignment keeps the grid showing the current handler rather
				// than an earlier one.
				grid.DataSource = _Errors;
			}
		}

	}
}
