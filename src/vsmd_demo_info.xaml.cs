/*
 * Displays a node's demo values (position, speed, acceleration, deceleration) in a user control.
 * set_info and show/hide only record pending changes in fields. Nothing reaches the screen until
 * update runs, which applies the pending visibility and, while visible, writes the stored values
 * into the text boxes.
 */
using System.Windows;
using System.Windows.Controls;

namespace VSMD
{
    /// <summary>
    /// Interaction logic for vsmd_demo_info.xaml
    /// </summary>
    public partial class vsmd_demo_info : UserControl
    {
        /// <summary>
        /// Last values received through set_info, kept so a repeated call with the same numbers
        /// does not mark a change.
        /// </summary>
        int pos = 0;
        float spd = 0;
        float acc = 0;
        float dec = 0;

        /// <summary>
        /// Set when set_info sees any of the four values differ from the stored ones; update only
        /// rewrites the text boxes while it is true.
        /// </summary>
        bool flag = false;

        public void show()
        {
           
            flagVisable = Visibility.Visible;
        }

        public void hide() {
           
            flagVisable = Visibility.Collapsed;
        }

        /// <summary>
        /// Desired visibility, applied to the control itself only when update runs.
        /// </summary>
        Visibility flagVisable = Visibility.Collapsed;
        public vsmd_demo_info()
        {
            InitializeComponent();
        }

        public  void set_info(int pos,float spd,float acc,float dec){
            if(pos!=this.pos ||
            spd!=this.spd ||
            acc !=this.acc ||dec!=this.dec){
                this.pos = pos;
                this.spd = spd;
                this.acc = acc;
                this.dec = dec;

                flag = true;
            }
        }

       
        public void update() {
            // Copies the pending visibility from show/hide onto the control, skipping the
            // assignment when it already matches.
            if (flagVisable != Visibility) {
                this.Visibility = flagVisable;
            }
            if (flagVisable == Visibility.Visible)
            {
                if (flag == true)
                {
                    // Position is an integer shown with "d"; the three rates use "f", the
                    // fixed-point format.
                    demo_node_pos.Text = pos.ToString("d");
                    demo_node_spd.Text = spd.ToString("f");
                    demo_node_acc.Text = acc.ToString("f");
                    demo_node_dec.Text = dec.ToString("f");
                }
            }
        }
    }
}
