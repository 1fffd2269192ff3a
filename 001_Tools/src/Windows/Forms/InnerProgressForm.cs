/*
 * Adapts InnerProgressForm2 to the older progress API. Settings live in static properties and are
 * copied onto the base instance in OnLoad. Maximum and value pass through an
 * InnerProgressValueCollection, which converts them to the base scale. Callers start a stage with
 * ProgressSet and advance it through ProgressValue.
 */
using System;

namespace Tools.Windows.Forms
{
    /// <summary>
    /// Okno, ktore ovlada stary InnerProgress (Progress). Vyuziva okno InnerProgressForm2, nastavenia su staticke
    /// a hodnoty sa mapuju cez InnerProgressValueCollection ako v InnerProgress2.
    /// </summary>
    public class InnerProgressForm : InnerProgressForm2
    {
        /// <summary>
        /// static new hides the instance members of the base class. They take effect only when
        /// OnLoad copies them, so set them before the form loads.
        /// </summary>
        public static new bool RequestCloseByLoad { get; set; }
        public static new bool ActivateForm { get; set; } = true;

        internal InnerProgressValueCollection InnerProgressValueCollection { get; set; } = new InnerProgressValueCollection("InnerProgressForm");

        protected override void OnLoad(EventArgs e)
        {
            base.RequestCloseByLoad = RequestCloseByLoad;
            base.ActivateForm = ActivateForm;
            base.OnLoad(e);
        }

        public new int ProgressMaximum
        {
            set
            {
                // Bez vnorenych priebehov zacina kazde nastavenie maxima novu stupnicu.
                if (InnerProgressValueCollection.Count <= 1)
                    InnerProgressValueCollection = new InnerProgressValueCollection("InnerProgressForm.ProgressMaximum");
                InnerProgressValueCollection.SetMaxValue(value);
                base.ProgressMaximum = InnerProgressValueCollection.MaximumProgressValue;
            }
        }

        /// <summary>
        /// Write only. The collection translates the raw value into the base scale before
        /// InvokeSetProgressValue receives it.
        /// </summary>
        public int ProgressValue
        {
            set { InvokeSetProgressValue(InnerProgressValueCollection.GetValue(value), InnerProgressValueCollection); }
        }

        public new string ProgressText
        {
            set { base.ProgressText = value; }
        }

        public void ProgressSet(int maximum, string text)
        {
            ProgressMaximum = maximum;
            // The value is reset after the maximum, so it is mapped against the new scale.
            ProgressValue = 0;
            ProgressText = text;
        }
    }
}
