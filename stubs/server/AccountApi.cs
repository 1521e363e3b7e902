// Stand-in for the vendor's account service (sign-in, registration, verification codes, password
// reset, user info), reached through the gateway POST /api/apiservice/apiroute (see ApiRoute.cs).
// Accounts registered here live in memory (store "accounts"); the codes it issues are written to
// stdout and kept in store "codes" until used. Answers have the shape of SignInJson.RegistrationReturn
// (RegistrationReturn1 with the user for newLogin and hmUserInfo); failures carry Success "false" and
// the reason in Reason.
namespace StandIn.Server;

public class Account
{
    public int Id { get; set; }
    public string UserId { get; set; } = "";
    public string UserName { get; set; } = "";
    public string Email { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Password { get; set; } = "";
    public string AccountType { get; set; } = "";
    public string Nickname { get; set; } = "";
    public string HeadPic { get; set; } = "";
    public string Address { get; set; } = "";
    public long RegisterTime { get; set; }
}

public class Accounts
{
    public int NextId { get; set; } = 1;
    /// <summary>By user id.</summary>
    public Dictionary<string, Account> Users { get; set; } = [];
    /// <summary>Account token issued by newLogin → user id.</summary>
    public Dictionary<string, string> Tokens { get; set; } = [];

    /// <summary>accountType "2" names an e-mail account, "1" a phone account.</summary>
    public Account? Find(string accountType, string account) =>
        account == "" ? null : Users.Values.FirstOrDefault(u => (accountType == "2" ? u.Email : u.Phone) == account);

    public string? UserOfToken(string token) => Tokens.GetValueOrDefault(token);
}

public static class AccountApi
{
    public static void MapAccount(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();
        state.Use<Accounts, int>("accounts", _ => 0);
        state.Use<Dictionary<string, string>, int>("codes", _ => 0);

        ApiRoute.Add("newLogin", (form, _) => state.Use<Accounts, IResult>("accounts", accounts =>
        {
            var type = form["accountType"].ToString();
            var user = accounts.Find(type, type == "2" ? form["email"].ToString() : form["phone"].ToString());
            if (user == null) return Fail("unknown account");
            if (user.Password != form["password"].ToString()) return Fail("wrong password");
            var token = ServerState.NewToken();
            accounts.Tokens[token] = user.UserId;
            return Ok("signed in", UserData(user, token));
        }), Fail);

        ApiRoute.Add("hmUserInfo", (form, _) => state.Use<Accounts, IResult>("accounts", accounts =>
            accounts.Users.TryGetValue(form["userId"].ToString(), out var user)
                ? Ok("ok", UserData(user, "")) : Fail("unknown user")), Fail);

        // event (e-mail) and smsType (phone): "1" registration, "2" password reset.
        ApiRoute.Add("sendEmail", (form, _) => SendCode(state, "2", form["email"].ToString(), form["event"].ToString()), Fail);
        ApiRoute.Add("smsValidate", (form, _) => SendCode(state, "1", form["phone"].ToString(), form["smsType"].ToString()), Fail);

        ApiRoute.Add("newestRegister", (form, _) =>
        {
            var type = form["accountType"].ToString();
            var account = type == "2" ? form["email"].ToString() : form["phone"].ToString();
            if (account == "" || form["password"].ToString() == "") return Fail("account and password are required");
            return state.Use<Accounts, IResult>("accounts", accounts =>
            {
                if (accounts.Find(type, account) != null) return Fail("account already registered");
                if (!TakeCode(state, "1", account, form["code"].ToString())) return Fail("wrong verification code");
                var id = accounts.NextId++;
                accounts.Users[id.ToString()] = new Account
                {
                    Id = id,
                    UserId = id.ToString(),
                    UserName = account,
                    Nickname = account,
                    Email = type == "2" ? account : "",
                    Phone = type == "1" ? account : "",
                    Password = form["password"].ToString(),
                    AccountType = type,
                    HeadPic = form["head_pic"].ToString(),
                    Address = form["address"].ToString(),
                    RegisterTime = ServerState.Now()
                };
                return Ok("registered");
            });
        }, Fail);

        ApiRoute.Add("newEditUserPwd", (form, _) =>
        {
            var type = form["accountType"].ToString();
            var account = type == "2" ? form["email"].ToString() : form["phone"].ToString();
            if (form["newPwd"].ToString() == "") return Fail("new password is required");
            return state.Use<Accounts, IResult>("accounts", accounts =>
            {
                var user = accounts.Find(type, account);
                if (user == null) return Fail("unknown account");
                if (!TakeCode(state, "2", account, form["code"].ToString())) return Fail("wrong verification code");
                user.Password = form["newPwd"].ToString();
                return Ok("password changed");
            });
        }, Fail);
    }

    private static IResult SendCode(ServerState state, string accountType, string account, string purpose)
    {
        if (purpose != "1" && purpose != "2") return Fail("unknown code purpose");
        if (account == "") return Fail("account is required");
        var known = state.Use<Accounts, bool>("accounts", a => a.Find(accountType, account) != null);
        if (purpose == "1" && known) return Fail("account already registered");
        if (purpose == "2" && !known) return Fail("unknown account");
        var code = Random.Shared.Next(100000, 1000000).ToString();
        state.Use<Dictionary<string, string>, int>("codes", codes => { codes[$"{purpose}:{account}"] = code; return 0; });
        Console.WriteLine($"[code] {(purpose == "1" ? "register" : "reset")} {account}: {code}");
        return Ok("verification code sent");
    }

    private static bool TakeCode(ServerState state, string purpose, string account, string code) =>
        state.Use<Dictionary<string, string>, bool>("codes", codes =>
            code != "" && codes.TryGetValue($"{purpose}:{account}", out var issued) && issued == code
            && codes.Remove($"{purpose}:{account}"));

    private static object UserData(Account user, string token) => new
    {
        code = "", userid = user.UserId, head_pic = user.HeadPic, id = user.Id, username = user.UserName,
        usertype = 1, address = user.Address, score = 0, registertime = user.RegisterTime, thirdtype = 1,
        email = user.Email, province = 0, outuserid = "", phone = user.Phone, token, birthday = 0,
        nickname = user.Nickname, sex = 0, autograph = "", trade = 0, custom_trade = ""
    };

    private static IResult Ok(string reason, object? data = null) =>
        Results.Json(new { Success = "true", ResultCode = "0", Reason = reason, data = data ?? new { code = "" } }, ServerState.Json);

    public static IResult Fail(string reason) =>
        Results.Json(new { Success = "false", ResultCode = "1", Reason = reason, data = (object?)null }, ServerState.Json);
}
