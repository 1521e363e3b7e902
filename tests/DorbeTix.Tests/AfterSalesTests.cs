/*
 * Runs headless Avalonia tests of the after-sales pages against the server reached through
 * StandIns. The pages covered are the service-outlet search by model and province, feedback
 * submission with three uploaded files, feedback validation, and the remote-install payment check.
 * Each test builds a view model with Picking.New and drives its properties and commands the way
 * the UI would. It then waits with Picking.Until or reads the shown prompt with Picking.Prompt.
 * Results are checked both on the view model and in the server's stored state, read as JSON
 * through StandIns.ServerState. Tests that need a user hold a Picking.SignIn in a using
 * declaration, so the sign-in is disposed when the test ends.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using DorbeTix.Helpers;
using DorbeTix.ViewModels.Pages;
using Newtonsoft.Json.Linq;

namespace DorbeTix.Tests;

public class AfterSalesTests
{
    [AvaloniaFact]
    public async Task Outlets_list_for_a_model_in_a_province_and_in_all_provinces_once_each()
    {
        // Reads StandIns.Server only for its side effect, so that whatever the property sets up is
        // in place before the view model starts loading.
        _ = StandIns.Server;
        var vm = Picking.New<ServiceOutletsViewModel>();
        await Picking.Until(() => vm.Provinces.Count > 1 && vm.Models.Count > 0);

        vm.SelectedModel = "DALNERIX N41";
        vm.SelectedProvince = vm.Provinces.First(p => p.Name == "广东省");
        // Waiting on both conditions keeps the assertions from reading a list left over from an
        // earlier load.
        await Picking.Until(() => !vm.IsLoading && vm.ServiceOutlets.Count > 0);
        Assert.Equal(["102", "103"], vm.ServiceOutlets.Select(o => o.id));
        Assert.Equal(("广州天河授权服务站", "陈经理", "020-38001234", "广州市天河区体育西路100号"),
            (vm.ServiceOutlets[0].name, vm.ServiceOutlets[0].principal, vm.ServiceOutlets[0].phone, vm.ServiceOutlets[0].address));

        vm.SelectedProvince = vm.Provinces[0];
        await Picking.Until(() => !vm.IsLoading && vm.ServiceOutlets.Count == 4);
        // Outlets 102 and 103 also matched the single-province search, but they appear once each
        // here.
        Assert.Equal(["101", "102", "103", "104"], vm.ServiceOutlets.Select(o => o.id));
        Assert.False(vm.HasNoResults);

        vm.SelectedModel = "DALNERIX T80";
        await Picking.Until(() => vm.HasNoResults);
        Assert.Empty(vm.ServiceOutlets);
    }

    [AvaloniaFact]
    public async Task Feedback_with_a_picture_a_video_and_an_attachment_arrives_with_their_uploaded_files()
    {
        using var signedIn = Picking.SignIn(register: false);
        var vm = Picking.New<FeedbackViewModel>();
        vm.InitBinding();
        var dir = Directory.CreateTempSubdirectory("feedback").FullName;
        var files = new[] { Path.Combine(StandIns.Root, "DorbeTix/Assets/Images/ok.png"), Path.Combine(dir, "fault.mp4"), Path.Combine(dir, "log.txt") };
        File.WriteAllBytes(files[1], [0, 0, 0, 24, 102, 116, 121, 112, 109, 112, 52, 50]);
        File.WriteAllText(files[2], "printer log " + Guid.NewGuid());
        foreach (var file in files) Picking.Next.Enqueue(file);
        await vm.SelectSelfCheckPageImageCommand.ExecuteAsync(null);
        await vm.SelectFaultVideoCommand.ExecuteAsync(null);
        await vm.SelectAttachmentoCommand.ExecuteAsync(null);
        (vm.Name, vm.PhoneNumber, vm.CompanyName, vm.ProjectCount, vm.ContentDescription) = ("Li Lei", "13800138000", "ACME", "12", "Paper jams " + Guid.NewGuid());
        var content = vm.ContentDescription;
        var offUiThread = new List<string?>();
        vm.PropertyChanged += (_, e) => { if (!Dispatcher.UIThread.CheckAccess()) offUiThread.Add(e.PropertyName); };

        await vm.SubmitCommand.ExecuteAsync(null);
        Assert.Equal(Picking.Text("Submit_Success"), await Picking.Prompt());
        // An empty name after success shows that the form was reset.
        Assert.Equal("", vm.Name);
        Assert.Empty(offUiThread);
        var posted = JArray.Parse(StandIns.ServerState("suggestions")).Single(s => (string)s["content"]! == content);
        Assert.Equal(("Li Lei", "13800138000", "ACME", "12"), ((string)posted["name"]!, (string)posted["phone"]!, (string)posted["company_name"]!, (string)posted["project_count"]!));
        var urls = new[] { (string)posted["image_url"]!, (string)posted["video_url"]!, (string)posted["attachment_url"]! };
        for (int i = 0; i < 3; i++)
        {
            // Each uploaded URL must end with an underscore followed by the local file name.
            Assert.EndsWith("_" + Path.GetFileName(files[i]), urls[i]);
            // Downloads each URL and compares it byte for byte with the local file.
            Assert.Equal(File.ReadAllBytes(files[i]), await new HttpClient().GetByteArrayAsync(urls[i]));
        }
    }

    [AvaloniaFact]
    public async Task Feedback_says_what_is_missing_or_wrong_and_sends_nothing()
    {
        var vm = Picking.New<FeedbackViewModel>();
        vm.InitBinding();
        (vm.Name, vm.PhoneNumber, vm.ContentDescription) = ("Han Meimei", "", "No phone " + Guid.NewGuid());
        await vm.SubmitCommand.ExecuteAsync(null);
        // Without a sign-in, the login prompt comes first, before the empty phone is checked.
        Assert.Equal(Picking.Text("Please_Login_First"), await Picking.Prompt());

        using var signedIn = Picking.SignIn(register: false);
        await vm.SubmitCommand.ExecuteAsync(null);
        Assert.Equal(Picking.Text("Please_Enter_Phone"), await Picking.Prompt());

        vm.PhoneNumber = "12345";
        await vm.SubmitCommand.ExecuteAsync(null);
        Assert.Equal(Picking.Text("Please_Enter_Valid_Phone"), await Picking.Prompt());
        Assert.Equal(("Han Meimei", ""), (vm.Name, vm.PhoneNumber));
        Assert.StartsWith("No phone ", vm.ContentDescription);
        Assert.DoesNotContain("Han Meimei", StandIns.ServerState("suggestions"));
    }

    [AvaloniaFact]
    public async Task Remote_install_confirm_reports_unpaid_until_the_order_is_paid()
    {
        using var signedIn = Picking.SignIn(register: false);
        var vm = Picking.New<RemoteInstallServiceViewModel>();

        await vm.ConfirmCommand.ExecuteAsync(null);
        Assert.Equal(Picking.Text("Payment_Unpaid"), await Picking.Prompt());

        // The server's orders are a JSON object keyed by order id. Exactly one order must belong
        // to the signed-in user, and its property name is the id passed to the paid endpoint
        // below.
        var order = JObject.Parse(StandIns.ServerState("orders")).Properties().Single(o => (string)o.Value["user_id"]! == SignInPublic.userId);
        // Marks the order paid on the server directly, so the second Confirm sees the payment.
        StandIns.ServerPost("/_admin/paid?order=" + order.Name);
        await vm.ConfirmCommand.ExecuteAsync(null);
        Assert.Equal(Picking.Text("Payment_Received"), await Picking.Prompt());
    }
}
