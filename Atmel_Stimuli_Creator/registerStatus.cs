using System;
using System.Collections.Generic;
using System.Linq;

namespace Atmel_Stimuli_Creator
{
    /// <summary>
    /// Stores the pattern as a list of time steps, each holding one bool per bit. It starts with 20
    /// steps, which is one page.
    /// </summary>
    public class registerStatus
    {
        List<List<Boolean>> _bitlist = new List<List<Boolean>>();
        /// <summary>
        /// Number of bits in every step, including appended ones.
        /// </summary>
        int _bitCnt = 8;

        public registerStatus()
        {
            for(int i = 0; i < 20; i++)
            {
                List<Boolean> mList = new List<Boolean>();
                for (int n = 0; n < _bitCnt; n++)
                {
                    mList.Add(false);
                }
                _bitlist.Add(mList);
            }
        }

        public registerStatus(int bitCnt)
        {
            _bitCnt = bitCnt;
            for (int i = 0; i < 20; i++)
            {
                List<Boolean> mList = new List<Boolean>();
                for (int n = 0; n < _bitCnt; n++)
                {
                    mList.Add(false);
                }
                _bitlist.Add(mList);
            }
        }

        /// <summary>
        /// Update bitlist at specificed position
        /// </summary>
        /// <param name="bit">Bit location (As powers of two)</param>
        /// <param name="timePos">Time position</param>
        /// <param name="value">Bool, true=1.</param>
        public void setbitlist(int bit, int timePos, bool value)
        {
            // At or past the end, this appends exactly one step of all-false bits and ignores bit
            // and value. Callers must therefore extend one index at a time, and the first call for
            // a new step does not store the value.
            if (_bitlist.Count <= timePos)
            {
                List<bool> newTime = new List<bool>();
                for (int i = 0; i < _bitCnt; i++)
                {
                    newTime.Add(false);
                }
                _bitlist.Add(newTime);
            }
            else
                _bitlist[timePos][bit] = value;
        }

        /// <summary>
        /// Update bitlist at specificed position
        /// </summary>
        /// <param name="bit">Bit location (As powers of two)</param>
        /// <param name="timePos">Time position</param>
        /// <param name="value">Bool, true=1.</param>
        public void setbitlist(int bit, int timePos, bool value, bool defaultState)
        {
            // Same as above, except the appended step is filled with defaultState. The value
            // argument is only used for steps that already exist.
            if (_bitlist.Count <= timePos)
            {
                List<bool> newTime = new List<bool>();
                for (int i = 0; i < _bitCnt; i++)
                {
                    newTime.Add(defaultState);
                }
                _bitlist.Add(newTime);
            }
            else
                _bitlist[timePos][bit] = value;
        }

        /// <summary>
        /// get bitlist at specificed position
        /// </summary>
        /// <param name="bit">Bit location (As powers of two)</param>
        /// <param name="timePos">Time position</param>
        public bool getbitlist(int bit, int timePos)
        {
            // An index past the stored steps or bits throws ArgumentOutOfRangeException.
            return _bitlist[timePos][bit];
        }

        /// <summary>
        /// Returns the size of the bitlist
        /// </summary>
        public int checkPage()
        {
            // This is the number of stored time steps. MainWindow grows it by 20 per new page, so
            // it stays a multiple of 20.
            return _bitlist.Count;
        }
    }
}
