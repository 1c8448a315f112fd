using System.Windows;

namespace Soltemex.DroidBuilder
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            ViewModel = new DroidBuilderViewModel();
            DataContext = ViewModel;
            ViewModel.Initialize();
        }

        /// <summary>
        /// Get the shell view model.
        /// </summary>
        public DroidBuilderViewModel ViewModel { get; private set; }
    }
}
