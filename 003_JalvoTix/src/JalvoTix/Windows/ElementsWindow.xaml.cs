namespace JalvoTix.Windows
{
    using System.Windows;

    /// <summary>
    /// The catalogue window over ElementsViewModel; OK confirms the chosen size.
    /// </summary>
    public partial class ElementsWindow : Window
    {
        public ElementsWindow()
        {
            this.InitializeComponent();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
