using System;

namespace BrmlToTopas
{
    /// <summary>
    /// The exception that is thrown for a diagnostic problem with an object.
    /// </summary>
    public class UnitException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the BrmlToTopas.UnitException class with a specified error message.
        /// </summary>
        /// <param name="reason">The reason for the exception.</param>
        /// <param name="text">The message that describes the error.</param>
        public UnitException(ReasonFlags reason, string text)
            : base(text)
        {
            // The reason is kept apart from the text so callers can branch on Reason without
            // parsing Message.
            this.reason = reason;
        }

        /// <summary>
        /// Initializes a new instance of the BrmlToTopas.UnitException class with a specified reason.
        /// </summary>
        /// <param name="reason">The reason for the exception.</param>
        public UnitException(ReasonFlags reason)
        {
            this.reason = reason;
        }


        /// <summary>
        /// Set only in the constructors and never changed afterwards.
        /// </summary>
        private ReasonFlags reason;
        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        /// <returns>The error message that explains the reason for the exception, or an empty string("").</returns>
        public override String Message
        {
            get
            {
                // Translate() always yields a sentence, so the message is never empty even though
                // the summary mentions ""; with the one-argument constructor, base.Message falls
                // back to the framework's default text, so both parts appear.
                return Translate(this.reason) + " " + base.Message;
            }
        }


        /// <summary>
        /// Gets the reason for the current exception.
        /// </summary>
        /// <returns>The reason for the exception.</returns>
        public ReasonFlags Reason
        {
            get
            {
                return this.reason;
            }
        }

        /// <summary>
        /// These texts are fixed English strings and do not come from UnitResources, so they stay
        /// untranslated whatever the UI culture.
        /// </summary>
        public static String Translate(ReasonFlags flags)
        {
            // Only two reasons have their own text; UnitNotComparable, PrefixStringMissing,
            // BaseUnitStringMissing and OperatorMissing fall to the default, as Undefined does.
            switch(flags)
            {
            	case ReasonFlags.UnitNotConvertable:
            		return "The unit can not be converted to the requested unit.";
                case ReasonFlags.UnitsDoNotMatchArithmetic:
            		return "The unit is not compatible to execute the requested arithmetic operation.";
            	default:
            		return "Unspecified unit exception.";
            }

        }




        /// <summary>
        /// The reason for the exception.
        /// </summary>
        public enum ReasonFlags
        {
            /// <summary>
            /// Undefined reason.
            /// </summary>
            Undefined,
			/// <summary>
			/// Exception reason if you try to add for example PSI to Ampere.
			/// </summary>
			UnitsDoNotMatchArithmetic,
			/// <summary>
			/// Exception reason if you try to compare for example PSI to Ampere.
			/// </summary>
			UnitNotComparable,
			/// <summary>
			/// Exception reason if you try to convert PSI to Ampere.
			/// </summary>
			UnitNotConvertable,
			/// <summary>
			/// Exception reason if you try to create a PrefixUnit without a prefix.
			/// </summary>
			PrefixStringMissing,
			/// <summary>
			/// Exception reason if you try to create a PrefixUnit without giving a base unit.
			/// </summary>
			BaseUnitStringMissing,
            /// <summary>
            /// Exception reason if you try to create a Unit pair without an operator.
            /// </summary>
            OperatorMissing
        }

    }
}
