using System.Windows;

namespace Tekken7TextureEditor
{
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
            FullLoggingCheckBox.IsChecked = MainWindow.AppSettings.EnableFullLogging;
            StyleComboBox.SelectedIndex = MainWindow.AppSettings.TextureEditorStyle;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.AppSettings.EnableFullLogging = FullLoggingCheckBox.IsChecked == true;
            MainWindow.AppSettings.TextureEditorStyle = StyleComboBox.SelectedIndex;
            MainWindow.AppSettings.Save();
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
