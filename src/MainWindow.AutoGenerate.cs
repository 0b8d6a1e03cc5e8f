#pragma warning disable 1591

namespace VSMD {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        #pragma warning disable 0169
        
        #line 26 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.TextBlock status_bar;
        
        #line default
        #line hidden
        
        
        #line 49 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.ComboBox com_ports;
        
        #line default
        #line hidden
        
        
        #line 50 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Button com_open;
        
        #line default
        #line hidden
        
        
        #line 51 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.ComboBox com_baudrate;
        
        #line default
        #line hidden
        
        
        #line 52 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.ComboBox com_data;
        
        #line default
        #line hidden
        
        
        #line 53 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.ComboBox com_parity;
        
        #line default
        #line hidden
        
        
        #line 54 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.ComboBox com_stop;
        
        #line default
        #line hidden
        
        
        #line 55 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.ComboBox com_flow_control;
        
        #line default
        #line hidden
        
        
        #line 56 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Button can_open;
        
        #line default
        #line hidden
        
        
        #line 58 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Button com_hs;
        
        #line default
        #line hidden
        
        
        #line 59 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.ComboBox com_mode;
        
        #line default
        #line hidden
        
        
        #line 61 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.CheckBox cmd_mode;
        
        #line default
        #line hidden
        
        
        #line 62 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.TextBlock no_res_cnt;
        
        #line default
        #line hidden
        
        
        #line 64 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Border cmd_box;
        
        #line default
        #line hidden
        
        
        #line 65 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.TextBlock cmd_cmd;
        
        #line default
        #line hidden
        
        
        #line 66 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.TextBlock cmd_res;
        
        #line default
        #line hidden
        
        
        #line 67 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.TextBox cmd_line;
        
        #line default
        #line hidden
        
        
        #line 70 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.WrapPanel motorList;
        
        #line default
        #line hidden
        
        #pragma warning restore 0169
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/VSMD1X7;component/mainwindow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\MainWindow.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.Initialized += new System.EventHandler(this.Window_Initialized);
            
            #line 7 "..\..\MainWindow.xaml"
            this.Closed += new System.EventHandler(this.Window_Closed);
            
            #line default
            #line hidden
            
            #line 8 "..\..\MainWindow.xaml"
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Window_Closing);
            
            #line default
            #line hidden
            
            #line 9 "..\..\MainWindow.xaml"
            this.Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);
            
            #line default
            #line hidden
            return;
            case 2:
            this.status_bar = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 3:
            this.com_ports = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 4:
            this.com_open = ((System.Windows.Controls.Button)(target));
            
            #line 50 "..\..\MainWindow.xaml"
            this.com_open.Click += new System.Windows.RoutedEventHandler(this.com_open_Click);
            
            #line default
            #line hidden
            return;
            case 5:
            this.com_baudrate = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 6:
            this.com_data = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 7:
            this.com_parity = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 8:
            this.com_stop = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 9:
            this.com_flow_control = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 10:
            this.can_open = ((System.Windows.Controls.Button)(target));
            
            #line 56 "..\..\MainWindow.xaml"
            this.can_open.Click += new System.Windows.RoutedEventHandler(this.can_open_Click);
            
            #line default
            #line hidden
            return;
            case 11:
            this.com_hs = ((System.Windows.Controls.Button)(target));
            
            #line 58 "..\..\MainWindow.xaml"
            this.com_hs.Click += new System.Windows.RoutedEventHandler(this.com_hs_Click);
            
            #line default
            #line hidden
            return;
            case 12:
            this.com_mode = ((System.Windows.Controls.ComboBox)(target));
            
            #line 59 "..\..\MainWindow.xaml"
            this.com_mode.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.com_mode_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 13:
            this.cmd_mode = ((System.Windows.Controls.CheckBox)(target));
            
            #line 61 "..\..\MainWindow.xaml"
            this.cmd_mode.Checked += new System.Windows.RoutedEventHandler(this.cmd_mode_Checked);
            
            #line default
            #line hidden
            
            #line 61 "..\..\MainWindow.xaml"
            this.cmd_mode.Unchecked += new System.Windows.RoutedEventHandler(this.cmd_mode_Unchecked);
            
            #line default
            #line hidden
            return;
            case 14:
            this.no_res_cnt = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 15:
            this.cmd_box = ((System.Windows.Controls.Border)(target));
            return;
            case 16:
            this.cmd_cmd = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 17:
            this.cmd_res = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 18:
            this.cmd_line = ((System.Windows.Controls.TextBox)(target));
            
            #line 67 "..\..\MainWindow.xaml"
            this.cmd_line.KeyDown += new System.Windows.Input.KeyEventHandler(this.TextBox_KeyDown);
            
            #line default
            #line hidden
            return;
            case 19:
            this.motorList = ((System.Windows.Controls.WrapPanel)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
