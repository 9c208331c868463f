/*
 * Main window that hands itself to mainUserControl as owner, forwards load and save menu clicks to
 * that control, and lets callers enable or disable the save item.
 */
using System.Windows;

namespace slake
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
			// Must follow InitializeComponent, which creates mainUserControl from the XAML.
			mainUserControl.owner = this;
		}

		public void EnableSaveGameMenuItem(bool enable)
		{
			saveGameMenuItem.IsEnabled = enable;
		}

		private void loadGameMenuItem_Click(object sender, RoutedEventArgs e)
		{
			mainUserControl.LoadGame();
		}

		private void saveGameMenuItem_Click(object sender, RoutedEventArgs e)
		{
			mainUserControl.verb_save();
		}
	}
}
