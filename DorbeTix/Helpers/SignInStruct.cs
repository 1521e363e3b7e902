/*
 * Holds the request payloads sent to the sign-in service, plus a few static settings shared across
 * the program. Each struct repeats the common fields signature, timestamp, fun, requestType and
 * appId, then adds the fields its own call needs. The structs have no logic beyond public fields,
 * except GetIndustry, which exposes the shared appKey through a property. Because they are value
 * types, assigning one to another variable copies all its fields.
 */
using System.Drawing;

namespace DorbeTix.Helpers
{
    public class SignInStruct
    {
        public struct MailboxVerification
        {
            public string signature;
            public string timestamp;
            public string fun;
            public string requestType;
            public string appId;
            public string email;
            /// <summary>
            /// The trailing underscore stays because event is a C# keyword and cannot be used as a
            /// field name without @.
            /// </summary>
            public int event_;


        }

        public struct GetUserInfo
        {
            public string signature;
            public string timestamp;
            public string requestType;
            public string fun;
            public string userId;
            public string appId;
        }


        public struct GetRegion
        {
            public string signature;
            public string timestamp;
            public string requestType;
            public string fun;
            public string appId;
            public string parent_id;
        }

        public struct GetIndustry
        {
            public string signature;
            public string timestamp;
            public string requestType;
            public string fun;
            public string appId;

            /// <summary>
            /// The key is not stored in the struct; each read returns the current static
            /// SignInStruct.appKey. Changing that static field therefore changes what every
            /// GetIndustry value reports.
            /// </summary>
            public string appKey
            {
                get
                {
                    return SignInStruct.appKey;
                }
            }
        }

        public struct VerificationCode
        {
            public string signature;
            public string timestamp;
            public string requestType;
            public string fun;
            public string appId;
            public string phone;
            public string smsType;
        }




        public struct ResetPassword
        {
            public string signature;
            public string timestamp;
            public string fun;
            public string requestType;
            public string appId;
            public string newPwd;
            public string phone;
            public string email;
            public string accountType;
            public string code;
        }

        /// <summary>
        /// In Register, accountType is an int, while ResetPassword, SignInEmail and SignIn hold it
        /// as a string. userType and source are also ints here.
        /// </summary>
        public struct Register
        {
            public string signature;
            public string timestamp;
            public string fun;
            public string requestType;
            public string appId;
            public string userName;
            public string password;
            public string phone;
            public int userType;
            public string address;
            public string email;
            public string thirdType;
            public string code;
            public string ip;
            public int accountType;
            public string head_pic;
            public string province;
            public string city;
            public string trade;
            public string customTrade;
            public int source;
        }
        /// <summary>
        /// Unlike SignIn, this payload carries both email and phone, alongside password and
        /// accountType.
        /// </summary>
        public struct SignInEmail
        {
            public string signature;
            public string timestamp;
            public string fun;
            public string requestType;
            public string appId;
            public string email;
            public string password;
            public string phone;
            public string accountType;
        }

        public struct SignIn
        {
            public string signature;
            public string timestamp;
            public string requestType;
            public string fun;
            public string appId;
            public string password;
            public string phone;
            public string accountType;
        }

        public struct VisitorLogin
        {
            public string signature;
            public string timestamp;
            public string fun;
            public string requestType;
            public string appId;
            public string tourist_num;
        }

        /// <summary>
        /// These static fields are public and not readonly, so any code can change them at run
        /// time, and every later reader sees the new value.
        /// </summary>
        public static string appKey = "YOUR_APP_KEY";
        public static string appId = "YOUR_APP_ID";
        public static string accountNumber = "";
        /// <summary>
        /// The three-argument Color.FromArgb takes red, green and blue bytes with full opacity.
        /// byte.Parse on each literal runs once, when the type is initialized.
        /// </summary>
        public static Color BackgroundColor = System.Drawing.Color.FromArgb(byte.Parse("253"), byte.Parse("104"), byte.Parse("38"));
    }
}
