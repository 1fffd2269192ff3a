/*
 * Holds one level of nested progress: its logical start and end, the Segment factor that maps its
 * units onto the shared scale, its own maximum, a name, and whether that maximum has been set.
 */
using System;

namespace Tools.Windows.Forms
{
    internal class InnerProgressValue
    {
        private decimal segment = 1;

        public InnerProgressValue()
        { }
        public InnerProgressValue(int startNo, int endNo, decimal segment, string name)
        {
            this.segment = segment;
            this.StartNo = startNo;
            this.EndNo = endNo;
            if (this.StartNo == this.EndNo)
                InnerProgressForm.TraceS.TraceInformation("Pozor, logicka začiatočná hodnota (" + this.StartNo + ") vnoreneho progressu je rovnaka ako koncova hodnota.");
            this.Name = name;
        }

        bool maximumWasSetted = false;
        public bool MaximumWasSetted
        {
            get { return maximumWasSetted; }
            set { maximumWasSetted = value; }
        }

        public decimal Segment
        {
            get { return segment; }
            set { segment = value; }
        }

        private int startNo;
        public int StartNo
        {
            // StartNo and EndNo are stored multiplied by Segment and read back divided and
            // rounded, so with Segment 5000, EndNo 20 is stored as 100000. Changing Segment later
            // changes what the getters return, while the stored value stays the same.
            get{ return (int)Math.Round((startNo / this.segment), 0); }
            set{ startNo = (int)(value * this.segment); }
        }

        private int endNo = 100;
        public int EndNo
        {
            get{ return (int)Math.Round((endNo / this.segment), 0); }
            set{ endNo = (int)(value * this.segment); }
        }

        int maximum;
        public int Maximum
        {
            get { return maximum; }
            set { maximum = value; }
        }

        string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
