/*
 * Carries a SerializationUpdateError code raised during version upgrades in Deserialize, and
 * builds the message text from that code.
 */
using System;

namespace Tools.Xml.Serialization
{
    public class SerializationUpdateException : Exception
    {
        private SerializationUpdateError serializationUpdateError;

        public SerializationUpdateException(SerializationUpdateError error)
        {
            this.serializationUpdateError = error;
        }

        public SerializationUpdateError SerializationUpdateError
        {
            get { return this.serializationUpdateError; }
            set { this.serializationUpdateError = value; }
        }

        /// <summary>
        /// The base constructor gets no message, so this override supplies it, and changing the
        /// error code through the setter changes the text. UpdateFailed and any unlisted code give
        /// the same text.
        /// </summary>
        public override string Message
        {
            get
            {
                switch (this.serializationUpdateError)
                {
                    case SerializationUpdateError.UpdateFailed:
                        return "Aktualizácia serializovanej triedy nebola úspešná.";
                    case SerializationUpdateError.NewestVersion:
                        return "Prilis vysoka verzia objektu - vyžšia, ako požadovaná.";
                    case SerializationUpdateError.UnupdateVersion:
                        return "Verzia objektu nie je aktualizovateľná (nemá nadefinované pravidlá na aktualizáciu).";
                    default:
                        return "Aktualizácia serializovanej triedy nebola úspešná.";
                }
            }
        }
    }
}
