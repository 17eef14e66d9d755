using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Amazon.S3;
using Amazon.S3.Model;
using DataModels;
using DataModels.CRMModels;
using DataModels.LocalDB;
using DataModels.SysaRioModel;
using iTextSharp.text.pdf;
using Xunit;

// Opens the agreement form as sign-in does (ShowDialog, behind the licence step: what sign-in saved is
// set up here) on a UI thread of its own; a timer there records and answers message boxes.
public class BaaUploadFormTests
{
    static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory, Stub = Environment.GetEnvironmentVariable("STUB_DATA_DIR");
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    readonly List<string> boxes = new List<string>();
    readonly AuthDetails auth = new AuthDetails { BusinessId = "B7", location = new Location { LocationID = "L7", LocationName = "Smile Dental", LocationAddress1 = "1 Main St", LocationCity = "Austin", LocationState = "TX", LocationZip = "78701" } };

    public BaaUploadFormTests()
    {
        foreach (string db in Directory.GetFiles(Bin, "Settings*.db")) File.Delete(db);
        File.WriteAllText(Path.Combine(Stub, "users.json"), "[{\"UserName\":\"baa\",\"BusinessID\":\"B7\",\"LocationID\":\"L7\",\"APIKey\":\"key-baa\"}]");
        File.WriteAllText(Path.Combine(Stub, "aws.json"), "{\"AccessKeyId\":\"testing\",\"SecretAccessKey\":\"testing\"}");
        new LightDBManager().SaveSavedBusinessModel(new SavedBusinessModel { business = new Business { BusinessID = "B7" }, location = auth.location }, out _);
    }

    static T F<T>(object o, string name) => (T)o.GetType().GetField(name, Any).GetValue(o);
    static void On(Control c, string e, EventArgs a) => typeof(Control).GetMethod(e, Any).Invoke(c, new object[] { a });
    static bool Uploaded => new LightDBManager().LoadBAAFormTable(out _).IsBAAUploaded;

    // Fills what the location does not give, lets `change` alter it, presses Submit; returns the dialog result.
    DialogResult Submit(Action<BaaUploadForm> change, Dictionary<string, string> errors = null)
    {
        DialogResult result = DialogResult.None;
        Exception error = null;
        var thread = new Thread(() =>
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.DialogResult == DialogResult.None).ToList())
                {
                    boxes.Add(F<string>(f, "msgbox_text"));
                    f.DialogResult = DialogResult.OK;
                }
            };
            timer.Start();
            var form = new BaaUploadForm(auth);
            form.Shown += (s, e) => form.BeginInvoke(new Action(() =>
            {
                try
                {
                    F<TextBox>(form, "txtEmail").Text = "ann@smile.example";
                    F<TextBox>(form, "txtSignedName").Text = "Ann Lee";
                    F<TextBox>(form, "txtSignerTitle").Text = "Owner";
                    F<CheckBox>(form, "chkAgree").Checked = true;
                    change(form);
                    F<Button>(form, "btnSave").PerformClick();
                    var provider = F<ErrorProvider>(form, "ErrorProvider");
                    foreach (Control c in new[] { "txtBusinessName", "txtZip", "txtEmail", "chkAgree", "signaturePanel" }.Select(n => F<Control>(form, n)))
                        if (provider.GetError(c) != "") errors?.Add(c.Name, provider.GetError(c));
                }
                catch (Exception ex) { error = ex; }
                if (form.DialogResult == DialogResult.None) form.Close();
            }));
            try { result = form.ShowDialog(); }
            catch (Exception ex) { error = ex; }
            timer.Dispose();
            form.Dispose();
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        if (error != null) throw error;
        return result;
    }

    static List<S3Object> Agreements(AmazonS3Client s3) =>
        s3.ListObjectsV2(new ListObjectsV2Request { BucketName = "crmdatabaa", Prefix = "B7/L7/" }).S3Objects;

    [Fact]
    public void Opens_PrefilledFromSignedInLocation_BadEntriesRefusedWithTheirMessages()
    {
        var errors = new Dictionary<string, string>();
        var s3 = new AmazonS3Client(Amazon.RegionEndpoint.USEast2);
        int before = Agreements(s3).Count;
        string[] shown = null;
        Assert.Equal(DialogResult.Cancel, Submit(f =>
        {
            shown = new[] { "txtBusinessName", "txtAddress", "txtCity", "txtState", "txtZip" }.Select(n => F<TextBox>(f, n).Text).ToArray();
            F<TextBox>(f, "txtBusinessName").Text = "";
            F<TextBox>(f, "txtZip").Text = "787";
            F<TextBox>(f, "txtEmail").Text = "ann@smile";
            F<CheckBox>(f, "chkAgree").Checked = false;
        }, errors));
        Assert.Equal(new[] { "Smile Dental", "1 Main St", "Austin", "TX", "78701" }, shown);
        Assert.Equal(new Dictionary<string, string> { ["txtBusinessName"] = "Business name is required.", ["txtZip"] = "Invalid zip code.", ["txtEmail"] = "Invalid email address.", ["chkAgree"] = "Please agree to the Terms of Service before signing." }, errors);
        Assert.Empty(boxes);
        Assert.Equal(before, Agreements(s3).Count);
        Assert.False(Uploaded);
    }

    [Fact]
    public void Submit_DrawModeWithNothingDrawn_RefusedAsUnsigned()
    {
        var errors = new Dictionary<string, string>();
        Assert.Equal(DialogResult.Cancel, Submit(f => F<RadioButton>(f, "rbDrawSignature").Checked = true, errors));
        Assert.Equal(new Dictionary<string, string> { ["signaturePanel"] = "Signature is required." }, errors);
        Assert.False(Uploaded);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Submit_TypedOrDrawnSignature_UploadsSignedPdfAndRecordsIt(bool drawn)
    {
        var s3 = new AmazonS3Client(Amazon.RegionEndpoint.USEast2);
        foreach (var o in Agreements(s3)) s3.DeleteObject("crmdatabaa", o.Key);
        Assert.Equal(DialogResult.OK, Submit(f =>
        {
            if (!drawn) return;
            F<RadioButton>(f, "rbDrawSignature").Checked = true;
            var pad = F<Panel>(f, "signaturePanel");
            On(pad, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
            for (int x = 20; x < 200; x += 10) On(pad, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, x, 10 + x % 40, 0));
            On(pad, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 200, 30, 0));
            Assert.NotNull(F<Image>(f, "bitmap"));
        }));
        Assert.Empty(boxes);
        var key = Assert.Single(Agreements(s3)).Key;
        Assert.Matches(@"^B7/L7/L7-[\d-]+\.\d{3}\.pdf$", key);
        byte[] pdf;
        using (var body = new MemoryStream())
        {
            s3.GetObject("crmdatabaa", key).ResponseStream.CopyTo(body);
            pdf = body.ToArray();
        }
        var reader = new PdfReader(pdf);
        string page1 = Encoding.GetEncoding(1252).GetString(reader.GetPageContent(1)), page2 = Encoding.GetEncoding(1252).GetString(reader.GetPageContent(2));
        Assert.Contains("(CUSTOMER BAA AGREEMENT)", page1);
        Assert.Contains("Our platform connects Smile Dental and other parties", page1);
        Assert.Contains("(Name: " + AppBranding.GetBaaSignerName() + ")", page1);
        Assert.Contains("(Name: Ann Lee)", page1);
        // The pad's capture (a blank pad packs into about 100 bytes).
        var signature = System.Text.RegularExpressions.Regex.Match(Encoding.GetEncoding(1252).GetString(pdf), @"/Subtype/Image/Width 484/Height 72/Length (\d+)");
        Assert.True(int.Parse(signature.Groups[1].Value) > 300);
        Assert.Contains("IP Address: 127.0.0.1, Machine Name: " + Environment.MachineName, page2);
        Assert.False(File.Exists(Path.Combine(Application.StartupPath, "BAASignature.bmp")) || File.Exists(Path.Combine(Application.StartupPath, "AppLogo.png")));
        Assert.True(Uploaded);
    }

    [Fact]
    public void Submit_WithoutAwsKeys_FailsWithMessage_RecordsNothing()
    {
        File.Delete(Path.Combine(Stub, "aws.json"));
        Assert.Equal(DialogResult.Cancel, Submit(f => { }));
        Assert.Equal(new[] { "Unable to upload the signed BAA document.", "Unable to complete the BAA signature. Please try again." }, boxes);
        Assert.False(Uploaded);
    }

    [Fact]
    public void Submit_SignatureImageNotSaved_FailsWithMessage_RecordsNothing()
    {
        string blocked = Directory.CreateDirectory(Path.Combine(Application.StartupPath, "BAASignature.bmp")).FullName;
        try { Assert.Equal(DialogResult.Cancel, Submit(f => { })); }
        finally { Directory.Delete(blocked); }
        Assert.Equal(new[] { "Unable to complete the BAA signature. Please try again." }, boxes);
        Assert.False(Uploaded);
    }
}
