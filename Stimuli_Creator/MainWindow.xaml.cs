using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO;
using Brushes = System.Windows.Media.Brushes;

namespace Stimuli_Creator
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Time steps start at 20 entries, which is one page.
        /// </summary>
        private registerStatus stimuliPoints = new registerStatus(); // make new class-member that holds all the bits for each time step
        double selectedMhz; // clock speed
        int pageStart, step;
        double period; // clock time
        double stepTime; // time between bits

        public MainWindow()
        {
            InitializeComponent();
        }

        // If anything is changed in the time department, the stepsize needs to be updated. Check that everything needed for that all exist
        private void stepSizeUpdater()
        {
            // The change handlers already fire while InitializeComponent is still building the
            // window, before these controls exist.
            if (registerSelection == null || seconds == null || stepSize == null || errorLabel == null) return;

            createBtn.IsEnabled = registerSelection.SelectedIndex != -1;

            double.TryParse(MHz.Text, out selectedMhz);
            // This is the clock period in seconds. For example, 1 MHz gives 1e-6 s.
            period = 1 / (selectedMhz * 1e6);

            stepTime = 0; double.TryParse(stepSize.Text, out stepTime);
            // stepTime is converted to seconds so it can be compared with period. Index 1 is ms
            // and index 2 is µs.
            if (seconds.SelectedIndex == 1)
                stepTime /= 1e3;
            else if (seconds.SelectedIndex == 2)
                stepTime /= 1e6;

            // A nonzero step shorter than one clock period would give 0 cycles per step. The
            // method stops here, so step keeps its previous value.
            if (stepTime < period && stepTime != 0)
            {
                MessageBox.Show("Stepsize too small");
                return;
            }
            if (stepTime < 0) createBtn.IsEnabled = true;

            // This is the number of clock cycles per grid step. At 1 MHz with a 1 ms step, that is
            // 1e-3 / 1e-6 = 1000 cycles.
            step = (int)(stepTime / period);

            double stepSizeValue = 0; double.TryParse(stepSize.Text, out stepSizeValue);
            // The labels use the step size in the chosen unit, not cycles. A page spans 20 steps,
            // so with a step of 2 ms, page 20 shows 40 to 80 ms.
            stepStart.Text = (pageStart * stepSizeValue) + " " + ((ComboBoxItem)seconds.SelectedItem).Content;
            stepStop.Text = ((pageStart + 20) * stepSizeValue) + " " + ((ComboBoxItem)seconds.SelectedItem).Content;
        }

        // Create stimili now. Open a dialog for name and path first
        private void createBtn_Click(object sender, EventArgs e)
        {
            SaveFileDialog fileSave = new SaveFileDialog();
            fileSave.Filter = ("Atmel stimuli files | *.stim;*.STIM | All files | *.*");
            fileSave.DefaultExt = ".stim";
            fileSave.FileName = registerSelection.Text + "_STIMFILE";

            // ShowDialog returns a nullable bool. The file is written only when the user confirms
            // the dialog.
            if ((bool)fileSave.ShowDialog())
            {
                using (StreamWriter file = new StreamWriter(fileSave.FileName))
                {
                    file.WriteLine("// Atmel Simulator 2 stimuli file created with Stimuli Creator");

                    // When looping is on, the body of the file sits between $repeat with the
                    // user's count and $endrep.
                    if ((bool)loopSelection.IsChecked) { file.Write("$repeat "); file.WriteLine(loopCount.Text); }                        // Check if user has loop enabled and prepare for it   

                    // registerValue starts at 0, so a first step whose value is 0 writes nothing.
                    int registerValue = 0, lastCycle = 0, lastRegisterValue;

                    // Every stored time step is exported, including steps on pages the user never
                    // drew on.
                    for (int time = 0; time < stimuliPoints.checkPage(); time++)
                    {
                        lastRegisterValue = registerValue;
                        registerValue = 0;

                        for (int bit = 0; bit < 8; bit++)
                        {
                            // Each set bit adds its weight, so bits 0 and 3 give 1 + 8 = 9.
                            if (stimuliPoints.getbitlist(bit, time))                                                                        // data = 2^bit if the current bit is set. data = 0 if not
                                registerValue += (int)Math.Pow(2, bit);
                        }
                        if (lastRegisterValue != registerValue)                                                                             // If the register value has changed, save it
                        {
                            // The delay line counts cycles since the last write. For example, with
                            // step = 1000, a change at time 5 after one at time 2 writes "#3000".
                            if (time * step - lastCycle != 0)                                                                                // Check if there has been a delay since the last bit change
                                file.WriteLine("#" + ((time * step) - lastCycle));                                                          // If yes, then add those lines

                            file.WriteLine(registerSelection.Text + " = " + registerValue);                                                 // Save and remember the cycle of this change
                            // This is the cycle of the latest write, which the next delay is
                            // measured from.
                            lastCycle = time * step;
                        }
                    }
                    if ((bool)loopSelection.IsChecked)
                        file.Write("$endrep ");
                }
            }
        }

        void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {   
            Point clickPoint = Mouse.GetPosition((Canvas)sender);                                                                               // location of mouse when clicked
            // Rows are 80 px tall with a 10 px gap, so each bit takes 90 px. For example, Y = 200
            // falls in row 2.
            int canvasLine = (int)(clickPoint.Y / 90);                                                                                          // bit row that the click is on
            // Columns are 50 px wide and start at x = 10, so 20 of them fill the 1000 px
            // rectangle. For example, X = 135 gives column 2.
            int canvasTime = (int)((clickPoint.X - 10) / 50);                                                                                   // bit column

            // Each click toggles the stored bit at the page-offset time.
            stimuliPoints.setbitlist(canvasLine, canvasTime + pageStart, !stimuliPoints.getbitlist(canvasLine, canvasTime + pageStart));        // saves bit for bit,time at canvasLine, canvasTime + pageStart

            lineUpdate(sender, e, canvasTime, canvasLine);                                                                                      // updating line
        }

        private void canvasFormat(object sender, RoutedEventArgs e)
        {
            // The lines must be added time-major, eight per column, to match the index formula in
            // lineUpdate. This runs on the last rectangle's Loaded event, so all eight rectangles
            // already sit at children 0 to 7.
            for (int _time = 0; _time < 20; _time++)                                                                                // Filling up each time step that is toggled with a high line
                for (int _bit = 0; _bit < 8; _bit++)                                                                                // Also create horizontal lines that take into account the toggled bits                   
                {
                    Line line = new Line();
                    line.Stroke = Brushes.Blue;
                    line.StrokeThickness = 4;
                    myCanvas0.Children.Add(line);
                    lineUpdate(myCanvas0, e, _time, _bit);

                }
        }

        private void pageChange(object sender, RoutedEventArgs e)
        {
                if (sender.Equals(prevPage))                                                                                            // if the previous page button has been pressed
                {
                    // pageStart stays a multiple of 20 and never drops below 0. The redraw below
                    // uses the new page offset.
                    if (pageStart != 0) pageStart -= 20;
                    for (int bit = 0; bit < 8; bit++)
                        for (int timePos = 0; timePos < 20; timePos++)
                            lineUpdate(myCanvas0, e, timePos, bit);
                }

                else if (sender.Equals(nextPage))                                                                                       // if the next page button has been pressed    
                {
                    pageStart += 20;
                    // checkPage returns the number of stored time steps. A count above pageStart
                    // means this page was filled before.
                    if (stimuliPoints.checkPage() > pageStart)                                                                          // Check if the next page already has existing bits or if the page is clean
                    {
                        for (int time = 0; time < 20; time++)                                                                              
                            for (int bit = 0; bit < 8; bit++)
                                lineUpdate(myCanvas0, e, time, bit);
                    }
                
                    else                                                                                                                // if the page is clean, refresh the page with the new specifications
                    {
                        // Time steps are visited in order, so each new time is exactly at the list
                        // end. The bit-0 call appends a list filled with the default, and bits 1
                        // to 7 then overwrite existing entries.
                        for (int time = pageStart; time < pageStart + 20; time++)                                                       // new list for the next page 
                            for (int bit = 0; bit < 8; bit++)
                                stimuliPoints.setbitlist(bit, time, (bool)defaultBitState.IsChecked, (bool)defaultBitState.IsChecked);  // New list will take specifications false or true

                        for (int time = 0; time < 20; time++)                                                                           // and update
                            for (int bit = 0; bit < 8; bit++)
                                lineUpdate(myCanvas0, e, time, bit);
                    }
                }


                // Both page buttons share this handler, so the labels are refreshed after either
                // one moves the page.
                double stepSizeValue = 0; double.TryParse(stepSize.Text, out stepSizeValue);                                            // updating start and stop times for the canvas
                stepStart.Text = (pageStart * stepSizeValue) + " " + seconds.Text;
                stepStop.Text = ((pageStart + 20) * stepSizeValue) + " " + seconds.Text;
        }

        /// <summary>
        /// _time is the column on screen. The stored time is _time + pageStart.
        /// </summary>
        private void lineUpdate(object sender, RoutedEventArgs e, int _time, int _bit)               //passing whichever line on the canvas that needs to be updated (maintains project integrity)
        {
            // The first eight canvas children are the row rectangles. canvasFormat then adds eight
            // lines per time column, in time order, so time 2, bit 3 is child 8 + 16 + 3 = 27.
            Line tmpLine = (Line)((Canvas)sender).Children[8 + 8 * _time + _bit];
            tmpLine.X1 = _time * 50 + 10;
            tmpLine.X2 = _time * 50 + 60;
            // A low bit draws at the bottom of its row (+80) and a high bit at the top (+20).
            if (!stimuliPoints.getbitlist(_bit, _time + pageStart))
                tmpLine.Y1 = tmpLine.Y2 = _bit * 90 + 80;
            else
                tmpLine.Y1 = tmpLine.Y2 = _bit * 90 + 20;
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
            if (registerSelection.SelectedIndex != -1)
            {
                createBtn.IsEnabled = true;
            }
        }

        private void defaultBitState_Checked(object sender, RoutedEventArgs e)
        {
            // Only the current page's 20 steps are overwritten. This runs only when the box is
            // checked, not when it is cleared.
            for (int time = pageStart; time < pageStart + 20; time++)
                for (int bit = 0; bit < 8; bit++)
                    stimuliPoints.setbitlist(bit, time, (bool)defaultBitState.IsChecked);

            for(int time = 0; time < 20; time++)
                for (int bit = 0; bit < 8; bit++)
                    lineUpdate(myCanvas0, e, time, bit);
        }
    }

    /// <summary>
    /// Each stored time step holds one list of bit values, indexed [time][bit].
    /// </summary>
    public class registerStatus         // Class made for holding each individual bit
    {                                   // contains a list(time) of lists(bit), each bit containing true or false.
        List<List<bool>> _bitlist = new List<List<bool>>();
        int _bitCnt = 8;
        public registerStatus()
        {
            for (int time = 0; time < 20; time++)
            {
                List<bool> tmpList = new List<bool>();
                for (int bit = 0; bit < _bitCnt; bit++)
                {
                    tmpList.Add(false);
                }
                _bitlist.Add(tmpList);
            }
        }

        /// <summary>
        /// Every step, including appended ones, holds bitCnt bits.
        /// </summary>
        public registerStatus(int bitCnt)
        {
            _bitCnt = bitCnt;
            for (int time = 0; time < 20; time++)
            {
                List<bool> tmpList = new List<bool>();
                for (int bit = 0; bit < _bitCnt; bit++)
                    tmpList.Add(false);
                _bitlist.Add(tmpList);
            }
        }

        public void setbitlist(int bit, int timePos, bool value)
        {
            // A missing time appends exactly one entry filled with false and ignores value.
            // Callers must therefore grow the list one time step at a time, in order.
            if (_bitlist.Count <= timePos)
            {
                List<bool> tmpList = new List<bool>();
                for (int _bit = 0; _bit < _bitCnt; _bit++)
                    tmpList.Add(false);
                _bitlist.Add(tmpList);
            }
            else
                _bitlist[timePos][bit] = value;
               
        }

        public void setbitlist(int bit, int timePos, bool value, bool defaultState)
        {
            // This is the same as the three-argument overload, but a newly appended step is filled
            // with defaultState.
            if (_bitlist.Count <= timePos)
            {
                List<bool> tmpList = new List<bool>();
                for (int _bit = 0; _bit < _bitCnt; _bit++)
                    tmpList.Add(defaultState);
                _bitlist.Add(tmpList);
            }
            else
                _bitlist[timePos][bit] = value;

        }

        public bool getbitlist(int bit, int timePos)
        {
            // A timePos or bit outside the stored range throws.
            return _bitlist[timePos][bit];
        }

        public int checkPage()
        {
            return _bitlist.Count;
        }
    }
}
