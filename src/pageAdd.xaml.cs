/*
 * Board-list page whose grid and buttons MainWindow subscribes to and handles.
 */
using System.Windows.Controls;

namespace Zenrelor
{
    /// <summary>
    /// pageAdd.xaml 的交互逻辑
    /// </summary>
    public partial class pageAdd : Page
    {
        public pageAdd()
        {
            InitializeComponent();
        }
    }
}
