/*
 * Lets the user draw an 8-bit register waveform over time steps on a canvas and writes it out as
 * an AVR stimuli file. A registerStatus object holds one row of eight booleans per time step.
 * Canvas clicks toggle bits in it, and lineUpdate redraws the matching Line so a high bit sits
 * near the top of its 90-pixel band and a low bit near the bottom. The canvas shows 20 steps at a
 * time from pageStart, and paging forward grows the data by 20 rows. stepSizeUpdater turns the
 * clock frequency and step size into a cycle count per step, which createBtn_Click uses for the
 * delay lines it writes.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;



namespace Atmel_Stimuli_Creator
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Seconds per clock cycle, taken from the frequency text; it is infinite when the
        /// frequency is 0 or cannot be parsed.
        /// </summary>
        double period;
        double stepTime;
        /// <summary>
        /// Whole clock cycles per time step, truncated toward zero; the delays in the written file
        /// are multiples of it.
        /// </summary>
        int step;
        
        double selectedMhz = 0;
        registerStatus stimuliPoints = new registerStatus();

        /// <summary>
        /// Index of the first time step on screen; it moves in steps of 20 and never drops below 0.
        /// </summary>
        int pageStart = 0;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Update timer values
        /// </summary>
        void stepSizeUpdater()
        {
            
            // WPF change handlers can fire while InitializeComponent is still building the window,
            // before these control fields are set, so the update is skipped until they exist.
            if(this.registerSelection == null || seconds == null || stepSize == null || errorLabel == null)
            {
                return;
            }

            // Restore visibility of error label
            errorLabel.Visibility = Visibility.Hidden;

            // Restore usability of bottom button
            createBtn.IsEnabled = registerSelection.SelectedIndex != -1;

            // Convert user inputs to 
            Double.TryParse(MHz.Text, out selectedMhz);
            // Example: 8 in the frequency box gives 1 / 8 000 000 = 125 ns per cycle.
            period = (1.0 / (selectedMhz * 1000000));

            stepTime = 0;
            // Change current time into seconds
            Double.TryParse(this.stepSize.Text, out stepTime);

            // Process overall seconds
            if(seconds.SelectedIndex == 1)
            {
                // Unit index 1 scales the typed value by 1/1000 and index 2 by 1/1 000 000, while
                // index 0 keeps it as typed.
                stepTime = stepTime / 1000;
            }
            else if(seconds.SelectedIndex == 2)
            {
                stepTime = stepTime / 1000000;
            }
            
            // A zero step size skips this check, so step becomes 0 and the file gets no delay
            // lines. With an infinite period, any nonzero step size lands here.
            if(stepTime < period && stepTime != 0)
            {
                errorLabel.Text = "Step size too small";
                errorLabel.Visibility = Visibility.Visible;
                this.createBtn.IsEnabled = false;                
            }
            else
            {
                if(stepTime < 0)
                {
                    this.createBtn.IsEnabled = true;
                }
                // Example: 8 MHz with 10 at unit index 2 gives 0.00001 / 0.000000125 = 80 cycles
                // per step.
                step = (int)(stepTime / period);

                Debug.WriteLine(this.stepTime);
                double stepSizeValue = 0;
                Double.TryParse(this.stepSize.Text, out stepSizeValue);
                // The page labels use the raw typed value with the unit text, not the scaled
                // stepTime. With pageStart 20 and a step size of 5, they show 100 and 200.
                this.stepStart.Text = (this.pageStart * stepSizeValue) + " " + ((ComboBoxItem)seconds.SelectedItem).Content;
                this.stepStop.Text = ((this.pageStart + 20) * stepSizeValue) + " " + ((ComboBoxItem)seconds.SelectedItem).Content;
            }

            


            
        }

        private void createBtn_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = @"Atmel stimuli files | *.stim;*.STIM | All files | *.*";
            dialog.DefaultExt = ".stim";
            dialog.FileName = this.registerSelection.Text + @"_STIMFILE";

            if (dialog.ShowDialog() == true)
            {
                using (StreamWriter write = new StreamWriter(dialog.FileName))
                {
                    write.WriteLine("// Atmel AVR stimuli file created with Stimuli Creator");

                    // When looping is on, the body is wrapped between a $repeat line with the
                    // count and a closing $endrep.
                    if (this.loopSelection.IsChecked == true)
                    {
                        write.Write("$repeat ");
                        write.WriteLine(this.loopCount.Text);
                    }

                    int registerValue=0;
                    int lastRegisterValue=0;
                    int lastCycle = 0;
                    // Write all register commands
                    for (int i=0; i < this.stimuliPoints.checkPage(); i++)
                    {
                        lastRegisterValue = registerValue;
                        registerValue = 0;
                        // Get bitvalue
                        for(int j=0; j < 8; j++)
                        {
                            if (this.stimuliPoints.getbitlist(j, i))
                            {
                                // Bit j weighs 2^j, so bits 0 and 3 high give 1 + 8 = 9.
                                registerValue += (int)Math.Pow(2, j);
                            }
                        }

                        // Only changes are written. Because registerValue starts at 0, an all-low
                        // first step writes nothing.
                        if (lastRegisterValue != registerValue)
                        {
                            // The delay counts cycles since the last written change. With step 80,
                            // a change at step 3 after one at step 1 writes #160. A change at step
                            // 0 gets no delay line.
                            if(0 != (i*step) - lastCycle)
                                write.WriteLine("#" + ((i * step) - lastCycle));
                          
                            write.WriteLine(this.registerSelection.Text + " = " + registerValue);
                          
                            lastCycle = (i*step);
                        }

                    }

                    if (this.loopSelection.IsChecked == true)
                    {
                        write.Write("$endrep ");
                    }
                }
                Debug.WriteLine(dialog.FileName);
            }
        }

        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // Each bit owns a 90-pixel band from the top, and each step owns a 50-pixel column
            // after a 10-pixel margin. A click at (135, 200) therefore toggles bit 2 at page step
            // 2.
            Point mPos = Mouse.GetPosition((Canvas)sender);

            Debug.WriteLine(mPos);
            Debug.WriteLine((int)(mPos.Y / 90));
            int setBit =(int)(mPos.Y / 90);
            int setTime =(int)((mPos.X - 10) / 50);

            // Update stimulidata
            stimuliPoints.setbitlist(setBit, setTime + pageStart, !stimuliPoints.getbitlist(setBit, setTime + pageStart));

            // Update line
            lineUpdate(sender, e, setTime, setBit);
        }

        /// <summary>
        /// Adds the signal lines for every bit and time step to the canvas.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void canvasFormat(object sender, RoutedEventArgs e)
        {
            Debug.WriteLine(sender);
            
            // Adds 160 lines, time-major, so the line for step i and bit j lands at child index 8
            // + 8*i + j, the index lineUpdate reads. It has to run before any other lineUpdate
            // call can find its line.
            for(int i = 0; i < 20; i++)
            {
                for(int j = 0; j < 8; j++)
                {
                    Line line = new Line();
                    line.Stroke = Brushes.Blue;
                    line.StrokeThickness = 4;
                    myCanvas0.Children.Add(line);
                    lineUpdate(myCanvas0, e, i, j);
                }
            }
        }

        void pageChange(object sender, RoutedEventArgs e)
        {
            if (sender.Equals(prevPage))
            {
                Debug.WriteLine(stimuliPoints.checkPage());
                // Going back from the first page keeps pageStart at 0 and only redraws.
                if (pageStart != 0)
                {
                    pageStart -= 20;
                }

                for (int i = 0; i < 20; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        lineUpdate(this.myCanvas0, e, i, j);
                    }
                }
                    
            }
            else if (sender.Equals(nextPage))
            {
                pageStart += 20;
                // Rows for this page already exist, so only a redraw is needed.
                if (stimuliPoints.checkPage() > pageStart)
                {
                    for (int i = 0; i < 20; i++)
                    {
                        for (int j = 0; j < 8; j++)
                        {
                            lineUpdate(this.myCanvas0, e, i, j);
                        }
                    }
                }
                else
                {
                    for(int i = pageStart; i < pageStart+20; i++)
                    {
                        for(int j = 0; j < 8; j++)
                        {
                            // The first call for a new step (j = 0) appends one row filled with
                            // the default state. The later calls for j = 1..7 then set the same
                            // value into that row. This relies on the data ending exactly at
                            // pageStart.
                            stimuliPoints.setbitlist(j, i, defaultBitState.IsChecked.Value, defaultBitState.IsChecked.Value);
                        }

                    }

                    for (int i = 0; i < 20; i++)
                    {
                        for (int j = 0; j < 8; j++)
                        {
                            lineUpdate(this.myCanvas0, e, i, j);
                        }
                    }
                }
            }

            // Update timestamps
            double stepSizeValue = 0;
            Double.TryParse(this.stepSize.Text, out stepSizeValue);
            // Unlike stepSizeUpdater, this takes the unit from the combo box text.
            this.stepStart.Text = (this.pageStart * stepSizeValue) + " " + seconds.Text;
            this.stepStop.Text = ((this.pageStart + 20) * stepSizeValue) + " " + seconds.Text;

        }

        void lineUpdate(object sender, RoutedEventArgs e, int _time, int _bit)
        {
            // Skips the first eight canvas children, which come before the generated lines. _time
            // is a page-relative column, while the bit is read at _time + pageStart.
            Line mLine = (Line)((Canvas)sender).Children[8 + (8 * _time) + _bit];

            mLine.X1 = _time * 50 + 10;
            mLine.X2 = _time * 50 + 60;
            if (!this.stimuliPoints.getbitlist(_bit, (_time + pageStart)))
            {
                // A low bit is drawn 80 pixels into its band and a high bit 20 pixels in; each
                // segment is 50 pixels wide.
                mLine.Y1 = mLine.Y2 = _bit * 90 + 80;

            }
            else
            {
                mLine.Y1 = mLine.Y2 = _bit * 90 + 20;
            }
        }

        private void stepSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            stepSizeUpdater();
        }

        private void seconds_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            stepSizeUpdater();
        }

        private void MHz_TextChanged(object sender, TextChangedEventArgs e)
        {
            stepSizeUpdater();
        }

        private void registerSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Enables creation only while a register is chosen and no step size error is shown.
            if (registerSelection.SelectedIndex != -1 && errorLabel.Visibility != Visibility.Visible)
            {
                this.createBtn.IsEnabled = true;
            }
        }

        private void defaultBitState_Checked(object sender, RoutedEventArgs e)
        {
            // Overwrites every bit on the visible page with the checkbox state. Rows for this page
            // already exist, so each call sets a value rather than appending.
            for (int i = pageStart; i < pageStart + 20; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    stimuliPoints.setbitlist(j, i, this.defaultBitState.IsChecked.Value);
                }

            }

            for (int i = 0; i < 20; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    lineUpdate(this.myCanvas0, e, i, j);
                }
            }
        }
    }
}
