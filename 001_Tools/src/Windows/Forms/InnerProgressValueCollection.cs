/*
 * Keeps a stack of nested progress levels and maps a step of the innermost level onto one shared
 * scale of MaximumProgressValue units. A level is pushed with Add, then SetMaxValue fixes its step
 * count, narrowing segment (shared units per step) and moving StartInnerNo (where the level
 * begins). GetValue converts a step to shared units, and RemoveLast pops back to the parent's
 * scale. While Locked is true, Add and RemoveLast do nothing, and SetMaxValue stops after its flag
 * check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tools.Windows.Forms
{
    internal class InnerProgressValueCollection : List<InnerProgressValue>
    {
        internal const int MaximumProgressValue = 1000000;

        public InnerProgressValueCollection(string sourceTest)
        {
            InnerProgressForm.TraceS.TraceInformation("Init progress collection from {0}", sourceTest);
            // Starts with a base level spanning the full scale, so there is always a parent level
            // to nest into.
            this.Add(new InnerProgressValue(0, MaximumProgressValue, this.segment, "Základný priebeh"));
        }

        bool locked = false;
        public bool Locked
        {
            get { return locked; }
            set { locked = value; }
        }

        private decimal segment = 1;
        public decimal Segment
        {
            get { return segment; }
            set { segment = value; }
        }

        private int maxValue = MaximumProgressValue;
        public int MaxValue
        {
            get { return maxValue; }
            set
            {
                InnerProgressForm.TraceS.TraceInformation("Set Max value to: {0},segment {1}, startInerNo{2}, countIners {3}", value, this.Segment, this.StartInnerNo, this.Count);
                maxValue = value;
            }
        }

        int startInnerNo;
        public int StartInnerNo
        {
            get { return startInnerNo; }
            set { startInnerNo = value; }
        }

        public void Add(int startNo, int endNo, string name)
        {
            this.Add(new InnerProgressValue(startNo, endNo, this.segment, name));
        }

        /// <summary>
        /// Hides List.Add; the new level takes the collection's current segment, which is the
        /// innermost level's shared units per step.
        /// </summary>
        public new void Add(InnerProgressValue innerProgressValue)
        {
            if (locked)
            {
                InnerProgressForm.TraceS.TraceInformation(DateTime.Now.ToString("HH:mm:ss.ffffff ") + "Call add inner progress, but it is locked.");
                return;
            }
            innerProgressValue.Segment = this.segment;
            base.Add(innerProgressValue);
        }

        public void RemoveLast()
        {
            if (locked)
            {
                InnerProgressForm.TraceS.TraceInformation(DateTime.Now.ToString("HH:mm:ss.ffffff ") + "Call remove last inner progress, but it is locked.");
                return;
            }
            // Needs at least two levels: with only the base level left, this[Count - 2] throws
            // ArgumentOutOfRangeException. The parent's segment is restored and the offset is
            // recomputed from all remaining levels.
            InnerProgressValue iplast = this[this.Count - 1];
            InnerProgressValue ipbeforelast = this[this.Count - 2];
            base.Remove(iplast);
            this.segment = ipbeforelast.Segment;
            this.StartInnerNo = GetStartInnerNo();
        }

        private int GetStartInnerNo()
        {
            decimal result = 0;
            foreach (InnerProgressValue ipv in this)
                result = result + (ipv.StartNo * ipv.Segment);
            return (int)result;
        }

        public void SetMaxValue(int max)
        {
            SetMaxValue(max, this[this.Count - 1]);
        }

        /// <summary>
        /// Worked example on a new collection: SetMaxValue(200) leaves StartInnerNo at 0, sets
        /// segment to (1000000 - 0) * 1 / 200 = 5000 and sets MaxValue to 200. Then Add(10, 20)
        /// followed by SetMaxValue(4) gives StartInnerNo 10 * 5000 = 50000 and segment (20 - 10) *
        /// 5000 / 4 = 12500, so GetValue(2) = 75000.
        /// </summary>
        private void SetMaxValue(int max, InnerProgressValue innerProgressValue)
        {
            try
            {
                innerProgressValue.MaximumWasSetted = true;
                // Every level must already have had its maximum set. Otherwise the exception is
                // caught below and only traced, leaving everything unchanged apart from the flag
                // just set.
                foreach (InnerProgressValue ip in this)
                    if (!ip.MaximumWasSetted)
                        throw new Exception(String.Format("Vnorený progress bar '{0}' nemá nastavenú maximálnu hodnotu.", ip.Name));
                if (locked)
                {
                    InnerProgressForm.TraceS.TraceInformation(DateTime.Now.ToString("HH:mm:ss.ffffff ") + "Call set max value inner progress, but it is locked.");
                    return;
                }
                if (max == 0) throw new Exception("Nepovolené nastavenie maximálnej hodnoty progress-baru na nulu. Počet vnorení: " + this.Count);
                this.StartInnerNo = (int)(innerProgressValue.StartNo * this.segment) + this.StartInnerNo;
                if (innerProgressValue.EndNo == innerProgressValue.StartNo)
                {
                    InnerProgressForm.TraceS.TraceInformation("Pridaný novy vnorený progress, má rovnakú hodnotu logického začiatku a konca. Hodnota: " + innerProgressValue.EndNo);
                }
                this.segment = ((innerProgressValue.EndNo - innerProgressValue.StartNo) * this.segment) / max;
                innerProgressValue.Segment = segment;
                innerProgressValue.Maximum = max;
                // Only the first successful call, made while MaxValue still holds its default,
                // replaces it; maxima set later for nested levels leave the counter's total alone.
                this.MaxValue = MaxValue == MaximumProgressValue ? max : this.MaxValue;
            }
            catch (Exception ex)
            {
                InnerProgressForm.TraceS.TraceError("{0}: {1}", DateTime.Now.ToString(), ex);
            }
        }

        public int GetValue(int i)
        {
            return (int)((i * this.segment) + this.StartInnerNo);
        }

    }
}
