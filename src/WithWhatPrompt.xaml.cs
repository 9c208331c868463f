using System.Windows;

namespace slake
{
	/// <summary>
	/// Interaction logic for WithWhatPrompt.xaml
	/// </summary>
	public partial class WithWhatPrompt : Window
	{
		public WithWhatPrompt()
		{
			InitializeComponent();
		}

		public string PromptText
		{
			get { return promptTextBlock.Text; }
			set { promptTextBlock.Text = value; }
		}

		/// <summary>
		/// What was typed, or an empty string when the dialog was closed without OK.
		/// </summary>
		public string Response { get; private set; } = string.Empty;

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			Response = responseTextBox.Text;
			DialogResult = true;
		}
	}
}
