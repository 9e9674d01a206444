/*
 * Carries a classification code alongside the message for errors raised by DataEntity subclasses.
 * It builds the visible Message by putting a fixed description of that code in front of whatever
 * text the constructor received.
 */
using System;

namespace BrmlToTopas
{
  //=============================================================================
    //=============================================================================
    /// <summary>
    /// Exceptions casued by the DataEntity "sub"classes.
    /// </summary>
    public class DataEntityException : Exception
    {
        //=============================================================================
        public enum ExceptionFlags
        {
            /// <summary>
            /// The codes are distinct sequential values from 0x00 to 0x09, not bits meant to be
            /// combined.
            /// </summary>
            Undefined = 0,
            ParserErrorRestrictionMissing = 0x01,
            ParseToDataEntityFailed = 0x02,
            DataBindingFailed = 0x03,
            DataBindingFailedInvalidType = 0x04,
            ValueGetFailed = 0x05,
            ValueSetFailed = 0x06,
            ModifyValueFailed = 0x07,
            RestrictedDataSetFailed = 0x08,
            RoundArgumentMismatch = 0x09
        }
        //=============================================================================
        private ExceptionFlags flags;
        //=============================================================================
        public DataEntityException(ExceptionFlags flags) : this(flags,"")
        {
            // Chains with empty text, so the base message is empty and Message ends in a space
            // after the description.
            this.flags = flags;
        }
        //=============================================================================
        public DataEntityException(ExceptionFlags flags, String text)
            : base(text)
        {
            this.flags = flags;
        }
        //=============================================================================
        public DataEntityException(ExceptionFlags flags, Exception inner)
            : base("", inner)
        {
            // The base message is empty here, so Message shows only the code description and the
            // detail lives in InnerException.
            this.flags = flags;
        }
        //=============================================================================
        public override string Message
        {
            get
            {
                // Example: ValueSetFailed with text "Argument is not a \"BooleanEntity\"." reads
                // "Unspecified unit exception. Argument is not a "BooleanEntity".", because
                // Translate has no case for that code.
                return DataEntityException.Translate(flags) + " " + base.Message;
            }
        }
        //=============================================================================
        //=============================================================================
        /// <summary>
        /// Describes the issue, which caused the exception.
        /// </summary>
        /// <param name="flag">The problem classifier (see ExceptionFlags).</param>
        public static String Translate(ExceptionFlags flag)
        {
            // Only three codes have their own text; every other code, Undefined included, maps to
            // the default sentence.
            switch (flag)
            {
                case ExceptionFlags.ParseToDataEntityFailed:
                    return "Failed to parse the value from a string (e.g. format mismatch etc, see inner exception for details).";
                case ExceptionFlags.ParserErrorRestrictionMissing:
                    return "No restriction is specified to parse the value.";
                case ExceptionFlags.RestrictedDataSetFailed:
                    return "Tried to add a data entry to a data set (e.g. a row to a table) where the restriction of the table and the entry to be added do not match.";
                default:
                    return "Unspecified unit exception.";
            }
        }

        /// <summary>
        /// Lets catch sites branch on the code without parsing Message.
        /// </summary>
        public ExceptionFlags Flags
        {
            get { return flags; }
        }
    }
}
