/*
 * Exception types for expected failures, whose message and title are looked up as localized text
 * rather than fixed strings. The base class uses the runtime type name as the message key and the
 * type name plus "_title" as the title key. It fetches both through an IStringLocator resolved
 * from the global service locator, so that locator must be configured before any of these
 * exceptions is constructed. Subclasses add no logic. They only give a distinct type name, and
 * therefore distinct keys, and may pass values that fill placeholders in the localized text.
 */
using System;
namespace TelvaRio.Adaptor.Exceptions
{
    public class ExpectedExcetpion : System.Exception
    {
        string _message;

        readonly string _title;

        /// <summary>
        /// Resolves the locator on every call. It formats only when extra values are given, so text
        /// looked up with no arguments keeps any literal braces. When arguments are given, every
        /// placeholder index in the text must be below the argument count, or string.Format throws.
        /// </summary>
        public static string GetValue(string key, params object[] addtionValues)
        {
            string value = CommonServiceLocator.ServiceLocator.Current.GetInstance<Interfaces.IStringLocator>().GetString(key);
            if (addtionValues.Length > 0)
            {
                value = string.Format(value, addtionValues);
            }
            return value;
        }

        public ExpectedExcetpion(params object[] addtionValues)
        {
            // GetType() gives the most derived type, so a subclass with no body still gets its own
            // keys, for example "ExpectedFileNotFound" and "ExpectedFileNotFound_title".
            var typeName = GetType().Name;
            _message = GetValue(typeName, addtionValues);
            // The title is formatted with the same arguments as the message.
            _title = GetValue(typeName + "_title", addtionValues);
        }

        public override string Message
        {
            get
            {
                return _message;
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
        }

        /// <summary>
        /// Replaces only the message after construction; Title keeps its localized value.
        /// </summary>
        public void SetMessage(string message)
        {
            _message = message;
        }
    }

    public class ExpectedUnSupportedFileType : ExpectedExcetpion
    {
        /// <summary>
        /// For ".xyz", the text under key "ExpectedUnSupportedFileType" has {0} filled with ".xyz".
        /// </summary>
        public ExpectedUnSupportedFileType(string fileExtension) : base(fileExtension)
        {
        }
    }

    public class ExpectedUnknown : ExpectedExcetpion
    {
    }

    public class ExpectedCanNotReachHost : ExpectedExcetpion
    {
    }

    public class ExpectedCanNotReachApi : ExpectedExcetpion
    {
    }

    public class ExpectedCanNotReachPrintCenter : ExpectedExcetpion
    {
    }

    public class ExpectedApiVersionTooLow : ExpectedExcetpion
    {
    }

    public class ExpectedInvailidateCredential : ExpectedExcetpion
    {
    }

    public class ExpectedHostPortOutSideRange : ExpectedExcetpion
    {
    }

    public class ExpectedAuthdicationNeeded : ExpectedExcetpion
    {
    }

    public class ExpectedInvalidateDomainName : ExpectedExcetpion
    {
    }

    public class ExpectedRequestTimeOut : ExpectedExcetpion
    {
    }

    public class ExpectedPaymentGatewayTimeOut : ExpectedExcetpion
    {
    }

    public class ExpectedFileNotFound : ExpectedExcetpion
    {
    }

    public class ExpectedFileCannotOpen : ExpectedExcetpion
    {
    }

    public class ExpectedNetworkDisconnected : ExpectedExcetpion
    {
    }

    public class ExpectedFileUploadDeny : ExpectedExcetpion
    {
    }

    public class ExpectedLoginNetworkIssue : ExpectedExcetpion
    {
    }

    public class ExpectedFileUploadIssue : ExpectedExcetpion
    {
    }

    public class ExpectedFileUploadUserCanceled : ExpectedExcetpion
    {
    }

    public class ExpectedFileSizeTooLarge : ExpectedExcetpion
    {
    }

    public class ExpectedPermissionIssue : ExpectedExcetpion
    {
    }
}
