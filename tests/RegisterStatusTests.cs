/*
 * Checks that two registerStatus classes behave alike by running every theory once per class. Each
 * instance is created through Activator, and setbitlist, getbitlist and checkPage are bound at
 * runtime through dynamic. AppendPage fills a page of steps before a toggle is checked, while the
 * other tests start from a fresh instance.
 */
using System;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Both programs hold the pattern in a registerStatus class of the same shape:
    /// Atmel_Stimuli_Creator's in registerStatus.cs, Stimuli_Creator's at the end of
    /// MainWindow.xaml.cs. Each test runs on both.
    /// </summary>
    public class RegisterStatusTests
    {
        // The loop that MainWindow.pageChange runs when Next page opens a new page.
        static void AppendPage(dynamic status, int pageStart, bool defaultState)
        {
            // Covers steps pageStart to pageStart+19 with bits 0 to 7, so pageStart 20 makes 160
            // calls for steps 20 to 39, each passing defaultState as both the value and the fourth
            // argument.
            for (int i = pageStart; i < pageStart + 20; i++)
                for (int j = 0; j < 8; j++)
                    status.setbitlist(j, i, defaultState, defaultState);
        }

        [Theory]
        [InlineData(typeof(Atmel_Stimuli_Creator.registerStatus))]
        [InlineData(typeof(Stimuli_Creator.registerStatus))]
        public void ClickTogglesOneBitAtThePageOffsetTime(Type part)
        {
            dynamic status = Activator.CreateInstance(part);
            AppendPage(status, 20, true);
            int pageStart = 20, setTime = 3, setBit = 2;

            // Toggles bit 2 at absolute step 23 (offset 3 plus page start 20) by writing back the
            // negation of its current value. Bit 3 of that step must keep its default, and step 3
            // must read false.
            status.setbitlist(setBit, setTime + pageStart, !status.getbitlist(setBit, setTime + pageStart));
            Assert.False(status.getbitlist(2, 23));
            Assert.True(status.getbitlist(3, 23));
            Assert.False(status.getbitlist(2, 3));

            // A second toggle restores the appended default of true.
            status.setbitlist(setBit, setTime + pageStart, !status.getbitlist(setBit, setTime + pageStart));
            Assert.True(status.getbitlist(2, 23));
        }

        [Theory]
        [InlineData(typeof(Atmel_Stimuli_Creator.registerStatus))]
        [InlineData(typeof(Stimuli_Creator.registerStatus))]
        public void NewPageStepIsFilledWithDefaultAndLaterBitsOverwriteIt(Type part)
        {
            dynamic status = Activator.CreateInstance(part);

            status.setbitlist(0, 20, false, true);
            // After the first write at step 20, checkPage is expected to report 21, and a second
            // write at that step leaves it unchanged.
            Assert.Equal(21, status.checkPage());
            Assert.True(status.getbitlist(0, 20));

            status.setbitlist(7, 20, false, true);
            Assert.Equal(21, status.checkPage());
            Assert.False(status.getbitlist(7, 20));
            Assert.True(status.getbitlist(6, 20));

            // Repeats the pattern on an instance built with the argument 16, using bits 12 and 11.
            status = Activator.CreateInstance(part, 16);
            status.setbitlist(12, 20, false, true);
            status.setbitlist(11, 20, false, true);
            Assert.True(status.getbitlist(12, 20));
            Assert.False(status.getbitlist(11, 20));
        }

        [Theory]
        [InlineData(typeof(Atmel_Stimuli_Creator.registerStatus))]
        [InlineData(typeof(Stimuli_Creator.registerStatus))]
        public void ReadPastStoredStepsThrows(Type part)
        {
            dynamic status = Activator.CreateInstance(part);
            // A fresh instance holds no step 20, so the read is expected to throw instead of
            // returning a default.
            Assert.Throws<ArgumentOutOfRangeException>(() => status.getbitlist(0, 20));
        }
    }
}
