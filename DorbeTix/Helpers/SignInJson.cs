/*
 * Shapes of the JSON replies from the sign-in and registration service; the outer class only
 * groups the nested types. Both reply types share an envelope of Success, ResultCode and Reason,
 * all held as strings. RegistrationReturn carries a data object holding only a code, while
 * RegistrationReturn1 carries a full user profile. Member names are spelled exactly as they are
 * used, including lower-case and underscored ones, so renaming one changes the name a name-based
 * serializer maps it to.
 */
namespace DorbeTix.Helpers
{
    public class SignInJson
    {
        public class RegistrationReturn
        {
            public string Success { get; set; }
            public string ResultCode { get; set; }
            public string Reason { get; set; }
            public Data data { get; set; }
        }


        public class Data
        {
            public string code { get; set; }
        }

        public class RegistrationReturn1
        {
            public string Success { get; set; }
            public string ResultCode { get; set; }
            public string Reason { get; set; }
            public Data2 data { get; set; }
        }

        /// <summary>
        /// The profile mixes types: id, usertype, score, registertime, birthday, province, sex,
        /// thirdtype and trade are ints, and everything else is a string.
        /// </summary>
        public class Data2
        {
            public string code { get; set; }
            public string userid { get; set; }
            public string head_pic { get; set; }
            public int id { get; set; }
            public string username { get; set; }
            public int usertype { get; set; }
            public string address { get; set; }
            public int score { get; set; }
            public int registertime { get; set; }
            public int thirdtype { get; set; }
            public string email { get; set; }
            public int province { get; set; }
            public string outuserid { get; set; }
            public string phone { get; set; }
            public string token { get; set; }
            public int birthday { get; set; }
            public string nickname { get; set; }
            public int sex { get; set; }
            public string autograph { get; set; }
            public int trade { get; set; }
            public string custom_trade { get; set; }
        }

    }
}
