/*
 * A ComboBox whose constructor loads its XAML and cancels copy operations started by
 * drag-and-drop, leaving other copies untouched.
 */
using System.Windows;
using System.Windows.Controls;

namespace SecureBrowserUserControl
{
	/// <summary>
	/// ComboBoxEx.xaml の相互作用ロジック
	/// </summary>
	public partial class ComboBoxEx : System.Windows.Controls.ComboBox
    {
		public ComboBoxEx()
        {
			InitializeComponent();

			DataObject.AddCopyingHandler(this, (sender, e) =>
			{
				if (e.IsDragDrop)
				{	// ドラッグ・アンド・ドロップを抑止する
					e.CancelCommand();
				}
			});
		}
	}
}
