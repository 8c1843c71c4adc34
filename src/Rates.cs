/*
 * Keeps a table of rates addressed by byte index, with index 0 holding the default rate passed to
 * the constructor, and maps each incoming rate to an index through LoadRate.
 */
using System;

namespace TorraNor.FODDs.eicSub2404
{
    class Rates
    {
        System.Collections.ArrayList _rates = null;
        int _zeroIndex = -1;

        public Rates(double defaultRate)
        {
            _rates = new System.Collections.ArrayList();
            _rates.Add(defaultRate);
        }

        public double this[int index]
        {
            get
            {
                return (double)_rates[index];               
            } 
        }

        public int Count
        {
            get
            {
                return _rates.Count;
            }
        }


        /// <summary>
        /// A near-zero rate gets one shared zero entry, added on first use. Any other rate reuses
        /// the first entry within 1%, is appended while there are fewer than 249 entries, or else
        /// takes the nearest entry; index 0 is never matched. Example: from [5], LoadRate(10)
        /// appends at index 1, and LoadRate(10.05) returns 1 because 10 lies between 9.9495 and
        /// 10.1505.
        /// </summary>
        public byte LoadRate(double rate)
        {
            if (rate > -0.00001 && rate < 0.00001)
            {
                if (_zeroIndex < 0)
                {
                    _rates.Add((double)0.0);
                    _zeroIndex = _rates.Count - 1;
                }
                return (byte)_zeroIndex;
            }


            byte i = 1;
            for (; i < _rates.Count; i++)
            {
                double d = (double)_rates[i];
                if (d > 0.99 * rate && d < 1.01 * rate)
                {
                    return i;
                }
            }

            if (_rates.Count < 249)
            {
                _rates.Add(rate);
                return (byte)(_rates.Count - 1);
            }

            byte b = 1;
            double minRate = 999999999999999.0;
            for (i = 1; i < _rates.Count; i++)
            {
                double d = (double)_rates[i];
                double difRate = (d < rate) ? rate - d : d - rate;
                if (difRate < minRate)
                {
                    minRate = difRate;
                    b = i;
                }
            }

            return b;
        }
    }
}
