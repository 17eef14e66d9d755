/*
 * Collects business and signer details, checks them, and turns a typed or mouse-drawn signature
 * into a signed PDF agreement that is uploaded and then recorded locally. In typed mode the panel
 * paints the signed name in a script font. In draw mode the mouse handlers paint strokes into a
 * bitmap, which the panel's Paint handler then draws. On Submit, the panel is captured to a
 * temporary bitmap file and a branding image is saved to a second file, both in the startup
 * folder. GeneratePdf reads both files into an iTextSharp document, builds the PDF in memory,
 * passes the bytes to UploadClientSignedPdf and always deletes the two files. The upload result is
 * stored in UploadSucceeded, which BtnSave_Click reads right after GeneratePdf returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Security;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DataModels;
using DataModels.SysaRioModel;
using AppLogger;
using CRMModels = DataModels.CRMModels;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Font = System.Drawing.Font;
using Image = System.Drawing.Image;
using Rectangle = System.Drawing.Rectangle;

/// <summary>
/// Form that collects the business and signer details, captures the signature
/// and uploads the signed BAA document.
/// </summary>
public sealed class BaaUploadForm : Form
{
    /// <summary>
    /// Drawn strokes are kept in this bitmap, which is created on the first mouse move of a stroke
    /// and set to null by ClearContent; SignaturePanel_Paint draws it at the panel's origin.
    /// </summary>
    private Image bitmap;
    /// <summary>
    /// Stays true only between a MouseDown in draw mode and the next MouseUp or MouseLeave;
    /// MouseMove draws only while it is set.
    /// </summary>
    private bool isDrawing;
    /// <summary>
    /// Written by GeneratePdf with the upload result and read by BtnSave_Click. Cancel resets it to
    /// false. If PDF building throws before the upload, it keeps its earlier value.
    /// </summary>
    internal bool UploadSucceeded;
    /// <summary>
    /// Holds the end of the last drawn segment, so each MouseMove joins on from where the previous
    /// one stopped.
    /// </summary>
    private Point lastPoint = new Point();
    private System.ComponentModel.IContainer components;
    private Panel signaturePanel;
    private LinkLabel clearSignatureLink;
    private Button btnSave;
    private Button btnClose;
    private Label lblSignature;
    private TextBox txtBusinessName;
    private Label lblBusinessName;
    private TextBox txtAddress;
    private Label lblAddress;
    private TextBox txtCity;
    private Label lblCity;
    private TextBox txtState;
    private Label lblState;
    private TextBox txtZip;
    private Label lblZip;
    private TextBox txtEmail;
    private Label lblEmail;
    private TextBox txtSignedName;
    private Label lblSignedName;
    private Panel panel1;
    private LinkLabel lnkTermsOfService;
    private Label lblAgree;
    private CheckBox chkAgree;
    private Label lblTitle;
    private TextBox txtSignerTitle;
    private Label lblSignerTitle;
    private ErrorProvider ErrorProvider;
    private RadioButton rbDrawSignature;
    private RadioButton rbTypeSignature;
    private Label lblRequiredNote;
    private Label lblStatus;
    private Panel headerPanel;
    private GroupBox businessInfoGroup;
    private GroupBox payeeInfoGroup;
    private GroupBox signatureGroup;
    private Panel pnlSignatureMode;
    private Panel agreementPanel;
    /// <summary>
    /// True means typed-signature mode and false means draw mode. It starts true to match the type
    /// option, which is checked by default, and is flipped by RbDrawSignature_CheckedChanged.
    /// </summary>
    private bool _isTypedSignature = true;

    /// <summary>
    /// Never null: it starts as an empty instance and is only replaced when the constructor gets a
    /// non-null argument. UploadClientSignedPdf reads its BusinessId and location.
    /// </summary>
    private AuthDetails _authDetails = new AuthDetails();
    public BaaUploadForm(AuthDetails authDetails)
    {
        // Turn on double-buffering to reduce flicker
        SetStyle(
            ControlStyles.UserPaint |
            ControlStyles.AllPaintingInWmPaint |
            ControlStyles.DoubleBuffer, true);
        // Child controls must exist before the lines below fill them in, so this call comes first.
        InitializeComponent();
   
        // Set icon
        System.Drawing.Icon icon = AppBranding.GetAppIcon();
        if (icon != null)
        {
            Icon = icon;
        }
        // Pressing Enter anywhere on the form runs BtnSave_Click.
        AcceptButton = btnSave;

        // When details are passed, the business fields are pre-filled from their location. The
        // user can still edit them, and validation reads the edited text.
        if (authDetails != null)
        {
            txtBusinessName.Text = authDetails.location.LocationName;
            txtAddress.Text = authDetails.location.LocationAddress1;
            txtCity.Text = authDetails.location.LocationCity;
            txtState.Text = authDetails.location.LocationState;
            txtZip.Text = authDetails.location.LocationZip;
            _authDetails = authDetails;
        }
    }


    /// <summary>
    /// Runs on Load and attaches the drawing handlers to the signature panel. BlackPanel1_Paint is
    /// attached in InitializeComponent, so both Paint handlers run on every repaint: the bitmap
    /// first, then the typed name in typed mode.
    /// </summary>
    private void Wire(object sender, EventArgs e)
    {
        signaturePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.SignaturePanel_Paint);
        signaturePanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SignaturePanel_MouseDown);
        signaturePanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SignaturePanel_MouseUp);
        signaturePanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SignaturePanel_MouseMove);
        signaturePanel.MouseLeave += new System.EventHandler(this.SignaturePanel_MouseLeave);
        FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
    }

    /// <summary>
    /// Draws the captured signature bitmap.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SignaturePanel_Paint(object sender, PaintEventArgs e)
    {
        if (bitmap != null)
        {
            // The bitmap is drawn unscaled. It was created at the panel's size, so it covers the
            // panel exactly.
            e.Graphics.DrawImage(bitmap, 0, 0);
        }
        // If no bitmap exists, leave the panel white
    }

    /// <summary>
    /// Releases the signature bitmap.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnFormClosing(object sender, FormClosingEventArgs e)
    {
        try
        {
            // Only the drawn-signature bitmap is released here. The captured file and the PDF are
            // handled in BtnSave_Click and GeneratePdf.
            bitmap?.Dispose();
        }
        catch(Exception)
        {
        }
    }

    /// <summary>
    /// Starts a stroke.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SignaturePanel_MouseDown(object sender, MouseEventArgs e)
    {
        // Only allow drawing when the draw mode is selected
        if (!_isTypedSignature)
        {
            // In typed mode nothing is set, so MouseMove draws nothing and typed text is the only
            // signature.
            isDrawing = true;
            lastPoint = e.Location;
        }
    }

    /// <summary>
    /// Stops drawing when the mouse leaves the panel.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SignaturePanel_MouseLeave(object sender, EventArgs e)
    {
        // Ending the stroke here stops a stray line being drawn from the exit point to the point
        // where the mouse comes back in.
        isDrawing = false;
    }

    /// <summary>
    /// Ends a stroke.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SignaturePanel_MouseUp(object sender, MouseEventArgs e)
    {
        isDrawing = false;
    }

    /// <summary>
    /// Draws the stroke onto the signature bitmap.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SignaturePanel_MouseMove(object sender, MouseEventArgs e)
    {
        try
        {
            if (isDrawing)
            {
                // The bitmap is sized once, to the panel's size at the first stroke. A new 32-bit
                // bitmap starts transparent, so the white panel background shows through around
                // the strokes.
                if (bitmap == null)
                {
                    // Create bitmap same size as panel
                    bitmap = new Bitmap(signaturePanel.Width, signaturePanel.Height);
                }

                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    Pen pen = new Pen(Brushes.Black);
                    pen.Width = 3.0F;
                    pen.MiterLimit = pen.Width * 1.25f;
                    pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                    g.SmoothingMode = SmoothingMode.AntiAlias;

                    // Draws a segment from the previous point to the current one. With the 3-pixel
                    // width and round joins, fast moves still look like one continuous line.
                    g.DrawLine(pen, lastPoint, e.Location);
                    pen.Dispose();

                    lastPoint = e.Location;
                    // Invalidate asks for a repaint, so SignaturePanel_Paint shows the new segment
                    // right away.
                    signaturePanel.Invalidate();
                }
            }
        }
        catch (Exception ex)
        {
            // Drawing errors are only logged, so one failed move loses one segment but does not
            // stop the stroke.
            FileLogger.AppendLog(string.Empty, string.Empty, "ClientSignature",
                                 MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error,
                                 "Signature Pad: " + ex.Message, true, true, FileLogger.LogCategory.Application);
        }
    }

    /// <summary>
    /// Clears the signature pad.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ClearSignatureLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // In typed mode the typed name is painted again at once, so only drawn strokes vanish for
        // good.
        ClearContent();
    }

    /// <summary>
    /// Validates the required fields.
    /// </summary>
    /// <returns></returns>
    private bool ValidateRequiredFields()
    {
        // Old error icons are removed first, so only the current problems are shown.
        ErrorProvider.Clear();
        // Every check runs, even after a failure, so the user sees an error icon on each bad field
        // at once. IsNullOrEmpty lets whitespace-only text through.
        bool isValid = true;
        if (string.IsNullOrEmpty(txtBusinessName.Text))
        {
            ErrorProvider.SetError(this.txtBusinessName, "Business name is required.");
            isValid = false;
        }
        if (string.IsNullOrEmpty(txtAddress.Text))
        {
            ErrorProvider.SetError(this.txtAddress, "Address is required.");
            isValid = false;
        }
        if (string.IsNullOrEmpty(txtCity.Text))
        {
            ErrorProvider.SetError(this.txtCity, "City is required.");
            isValid = false;
        }
        if (string.IsNullOrEmpty(txtState.Text))
        {
            ErrorProvider.SetError(this.txtState, "State is required.");
            isValid = false;
        }

        if (string.IsNullOrEmpty(txtZip.Text))
        {
            ErrorProvider.SetError(this.txtZip, "Zip is required.");
            isValid = false;
        }
        else if (!System.Text.RegularExpressions.Regex.IsMatch(txtZip.Text, @"^\d{5}(-\d{4})?$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
        {
            ErrorProvider.SetError(this.txtZip, "Invalid zip code.");
            isValid = false;
        }

        if (string.IsNullOrEmpty(txtEmail.Text))
        {
            ErrorProvider.SetError(this.txtEmail, "Email is required.");
            isValid = false;
        }
        else if (!System.Text.RegularExpressions.Regex.IsMatch(txtEmail.Text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
        {
            ErrorProvider.SetError(this.txtEmail, "Invalid email address.");
            isValid = false;
        }

        if (string.IsNullOrEmpty(txtSignedName.Text))
        {
            ErrorProvider.SetError(this.txtSignedName, "Name is required.");
            isValid = false;
        }
        if (string.IsNullOrEmpty(txtSignerTitle.Text))
        {
            ErrorProvider.SetError(this.txtSignerTitle, "Title is required.");
            isValid = false;
        }
        // In draw mode at least one stroke is needed; in typed mode the required name is the
        // signature.
        if (!_isTypedSignature && bitmap == null)
        {
            ErrorProvider.SetError(this.signaturePanel, "Signature is required.");
            isValid = false;
        }
        if (!chkAgree.Checked)
        {
            ErrorProvider.SetError(this.chkAgree, "Please agree to the Terms of Service before signing.");
            isValid = false;
        }


        return isValid;
    }

    /// <summary>
    /// Saves the signature, generates and uploads the signed document.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BtnSave_Click(object sender, EventArgs e)
    {
        // Validate all required fields before saving
        if (ValidateRequiredFields())
        {
            try
            {
                // The border is hidden during the capture so it is not drawn into the signature
                // image. It is restored just after saving.
                signaturePanel.BorderStyle = BorderStyle.None;

                // Save BAA signature bitmap 
                Image vendorSignature;
                int width = signaturePanel.Size.Width;
                int height = signaturePanel.Size.Height;
                Bitmap signatureBitmap = new Bitmap(width, height);
                // DrawToBitmap captures whatever the panel shows at that moment: drawn strokes,
                // the typed name in script, or plain white.
                signaturePanel.DrawToBitmap(signatureBitmap, new Rectangle(0, 0, width, height));
                // GeneratePdf reads this exact path back and deletes it in its finally block.
                signatureBitmap.Save(Path.Combine(Application.StartupPath, "BAASignature.bmp"), ImageFormat.Bmp);
                signatureBitmap.Dispose();
                signaturePanel.BorderStyle = BorderStyle.FixedSingle;

                // Save the vendor signature image used in the document
                vendorSignature = AppBranding.GetSignatureImage();
                using (vendorSignature)
                {
                    vendorSignature.Save(Path.Combine(Application.StartupPath, "AppLogo.png"), ImageFormat.Png);
                }
            }
            catch (Exception ex)
            {
                // A failed capture is logged and nothing is generated or uploaded, so no agreement
                // goes out without its images; the form stays open for another try.
                FileLogger.AppendLog("API call failure during BAA sign upload. Error Message" + ex.Message, string.Empty, "ClientSignature",
                                 MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error,
                                 "Image Processing issue for PDF Apps logo.", true, true, FileLogger.LogCategory.Application);
                signaturePanel.BorderStyle = BorderStyle.FixedSingle;
                DeleteImageFiles(Path.Combine(Application.StartupPath, "BAASignature.bmp"));
                MessageBox.Show("Unable to complete the BAA signature. Please try again.", SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // GeneratePdf returns nothing; its result comes back through UploadSucceeded, which is
            // why that field is checked on the next line.
            GeneratePdf();
            if (UploadSucceeded)
            {
                lblStatus.Text = "BAA signed and uploaded successfully.";
                lblStatus.ForeColor = System.Drawing.Color.Green;
                // Setting DialogResult to OK before Close lets a caller that used ShowDialog tell
                // a completed upload apart from a cancel.
                DialogResult = DialogResult.OK;
                this.Close();
                return;
            }
            // On failure the form stays open with its entries kept, so the user can submit again.
            MessageBox.Show("Unable to complete the BAA signature. Please try again.", SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Uploads the signed document.
    /// </summary>
    /// <param name="clientSignedPdf"></param>
    /// <returns></returns>
    private bool UploadClientSignedPdf(byte[] clientSignedPdf)
    {
        // Every path below sets this again; its starting value is only the default.
        bool IsBAAUploaded = true;
        // Applies only to reading the keys from local storage, not to the upload.
        const int maxRetries = 5;
        Utility.S3LogUploader s3LogUploader;
        SecureString accessKey, secretKey;

        string body = string.Empty;
        try
        {
            var httpClient = new HttpClient();

            MultipartFormDataContent content = new MultipartFormDataContent();
            content.Add(new StringContent(_authDetails.BusinessId), "BussinessId");
            content.Add(new StringContent(txtSignedName.Text.Trim()), "signedName");
            content.Add(new StringContent(txtEmail.Text.Trim()), "businessName");
            content.Add(new ByteArrayContent(clientSignedPdf, 0, clientSignedPdf.Length), "baaDocData",
                                        $"{_authDetails.location?.LocationID?.Trim()}{"-"}{DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss.fff")}{".pdf"}");

            var lightDBManager = new DataModels.LocalDB.LightDBManager();
            (accessKey, secretKey) = (null, null); // Default values
            // Only IOException is retried. The waits are 200, 400, 600 and 800 ms. On the fifth
            // try the filter no longer matches, so that exception goes to the outer catch and the
            // method returns false.
            for (int retry = 0; retry < maxRetries; retry++)
            {
                try
                {
                    (accessKey, secretKey) = lightDBManager.GetSafeConfig();
                    // The first read that succeeds ends the loop at once.
                    break; // Success
                }
                catch (IOException) when (retry < maxRetries - 1)
                {
                    System.Threading.Thread.Sleep(200 * (retry + 1)); // wait before retry
                }
            }

            // Both keys are required. If either is null, the upload is not tried and the user gets
            // a message instead.
            if (accessKey != null && secretKey != null)
            {
                s3LogUploader = new Utility.S3LogUploader(accessKey, secretKey);
                // Passes the uploader the PDF bytes, the business and location IDs, and a name
                // made of the trimmed location ID, a dash, a timestamp down to milliseconds and
                // ".pdf".
                s3LogUploader.ProcessAndUploadFile(clientSignedPdf, _authDetails.BusinessId, _authDetails.location?.LocationID.ToString(),
                                              $"{_authDetails.location?.LocationID?.Trim()}{"-"}{DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss.fff")}{".pdf"}", out string errorMessage);
                // Success here means an empty error message from the uploader.
                if (string.IsNullOrEmpty(errorMessage))
                {
                    // A record with IsBAAUploaded set to true is written to the local store, but
                    // only after a successful upload.
                    var baaForm = new CRMModels.BAAForm();
                    baaForm.IsBAAUploaded = true;
                    lightDBManager.SaveBAAFormSettings(baaForm, out string errorMsg);
                    // A record that could not be saved counts as a failure, so the form is not
                    // closed as signed.
                    IsBAAUploaded = string.IsNullOrEmpty(errorMsg);
                }
                else
                    IsBAAUploaded = false;
            }
            else
            {
                MessageBox.Show("Unable to upload the signed BAA document.", SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                IsBAAUploaded = false;
            }
        }
        catch (Exception)
        {
            FileLogger.AppendLog("API call failure during BAA sign upload. Error Message" + body, string.Empty, "ClientSignature",
                                 MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error,
                                 "Image Processing issue for PDF Apps logo.", true, true, FileLogger.LogCategory.Application);
            // Any failure, including the last IOException from the retry loop, ends as false
            // without showing a message.
            IsBAAUploaded = false;
        }
        return IsBAAUploaded;
    }

    /// <summary>
    /// Checks that every comma-separated entry is a valid email address.
    /// </summary>
    /// <param name="signedBy"></param>
    /// <returns></returns>
    private bool ValidateSignedBy(string signedBy)
    {
        bool isValid = false;
        try
        {
            // Only the whole string is trimmed, so a space after a comma stays in the next entry
            // and counts toward its length.
            List<string> items = signedBy.Trim().Split(',').ToList();
            // Split always returns at least one item, so an empty input gives one empty entry,
            // which fails IsValidEmail and makes the result false.
            if (items.Count > 0)
            {
                foreach (var item in items)
                {
                    if (!IsValidEmail(item))
                    {
                        isValid = false;
                        break;
                    }
                    // This stays true only if every entry passes. The first failure breaks out of
                    // the loop with false.
                    isValid = true;
                }
            }
        }
        catch (Exception)
        {
            // Null input throws at Trim, ends up here, and returns false.
            FileLogger.AppendLog("Invalid email address for CCs", string.Empty, "ClientSignature",
                                MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error,
                                "Image Processing issue for PDF Apps logo.", true, true, FileLogger.LogCategory.Application);
        }
        return isValid;
    }

    /// <summary>
    /// Checks an email address.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool IsValidEmail(string value)
    {
        bool isValid = false;
        try
        {
            Regex r = new Regex(@"^(?=.{1,64}@.{4,64}$)(?=.{6,100}$).*");
            if (r.Match(value).Success)
            {
                isValid = true;
            }
            else
            {
                isValid = false;
            }
        }
        catch (Exception)
        {
            // A null value makes Match throw, and this returns false.
            isValid = false;
        }
        return isValid;
    }

    /// <summary>
    /// Clears the signature pad.
    /// </summary>
    private void ClearContent()
    {
        try
        {
            signaturePanel.Controls.Clear();
            // Setting the field to null makes SignaturePanel_Paint draw nothing, and the next
            // stroke creates a new bitmap.
            bitmap?.Dispose();
            bitmap = null;
            signaturePanel.Invalidate();
            // Refresh repaints at once instead of waiting for the message queue, so the pad is
            // blank before the next input.
            signaturePanel.Refresh();
        }
        catch (Exception)
        {
            FileLogger.AppendLog("BAA Signature Pad Clear issue", string.Empty, "ClientSignature",
                                MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error,
                                "Image Processing issue for PDF Apps logo.", true, true, FileLogger.LogCategory.Application);
        }
    }

    /// <summary>
    /// Shortens a time zone name to its initials.
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    private string ChangeToShortName(string data)
    {
        // Each space-separated word becomes its first letter, but a word that starts with "(" is
        // kept whole. For example, "Eastern Standard Time" becomes "EST".
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        char[] cList = { ' ' };
        // Two spaces in a row give an empty word, and s[0] then throws; GeneratePdf's catch
        // handles that case.
        string[] cData = data.Split(cList);
        foreach (string s in cData)
        {
            if (s[0] != '(')
                sb.Append(s[0]);
            else
                sb.Append(s);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Converts a string to a MemoryStream
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public Stream CreateStringStream(string data)
    {
        MemoryStream ms;
        StreamWriter writer;
        // convert string to stream
        ms = new MemoryStream();
        // The writer is not disposed, because disposing it would close ms. The caller owns the
        // returned stream.
        writer = new StreamWriter(ms);
        writer.Write(data);
        writer.Flush();
        // The position goes back to 0, so readers start at the first byte written and not at the
        // end.
        ms.Position = 0;

        return ms;
    }

    /// <summary>
    /// Generates the signed document and uploads it.
    /// </summary>
    private void GeneratePdf()
    {
        
        try
        {
            Document document;
            iTextSharp.text.Font font;
            string oneLine;
            PdfPCell cell;
            PdfPCell cell1;
            iTextSharp.text.Font bodyFont;
            PdfPTable table;

            string businessName;
            System.Text.StringBuilder mailBody = new System.Text.StringBuilder();
            // Both paths must match the file names written in BtnSave_Click, because the images
            // are read back from them.
            var LogoFilePath = Path.Combine(Application.StartupPath, "AppLogo.png");

            // Separated client and vendor signature image file path
            var ClientSignatureFilePath = Path.Combine(Application.StartupPath, "BAASignature.bmp");
            DateTime currentTime = DateTime.Now;
            // Formats in 12-hour time with milliseconds and an AM/PM marker.
            string currentTimeStr = currentTime.ToString("MM-dd-yyyy - hh:mm:ss.fff tt");
            businessName = txtBusinessName.Text;
            TimeZone localZone = TimeZone.CurrentTimeZone;
            string mailBodyText = "<p>Date & Time: " + currentTimeStr + "</p><p>Business Name: " + businessName + "</p><p>BAA Location: " + LogoFilePath
                 + "</p><p>Client Signature Location: " + ClientSignatureFilePath + "</p><p>Signed Name: " + txtSignedName.Text
                 + "</p><p>Title: " + txtSignerTitle.Text + "</p>";

            mailBody.Append(mailBodyText);
            mailBody.Append(string.Format("<p>Date: {0}, Time Zone: {1}, IP Address: {2}, Machine Name: {3}, MAC Address: {4}</p>",
                             DateTime.Now, ChangeToShortName(localZone.StandardName),
                             GetPublicIpAddress(),
                             Environment.MachineName,
                             GetMacAddress()));

            // This stream receives the whole PDF. The outer finally disposes it after the bytes
            // have been copied out.
            var memoryStream = new MemoryStream();
            try
            {
                // The agreement body is the same terms text the preview link shows, with the
                // business name filled in.
                var termsText = GetToSFromAppFolder(businessName);
                // This audit line is built once and printed alone on the second page. It calls the
                // public-IP lookup, which may block on the network.
                string auditLine = string.Format("Date: {0}, Time Zone: {1}, IP Address: {2}, Machine Name: {3}, MAC Address: {4}",
                             DateTime.Now, ChangeToShortName(localZone.StandardName),
                             GetPublicIpAddress(),
                             Environment.MachineName,
                             GetMacAddress());
                // Legal page size with margins of 20 points left and right and 25 points top and
                // bottom.
                document = new Document(PageSize.Legal, 20f, 20f, 25f, 25f);
                try
                {
                    // CloseStream set to false keeps memoryStream open after document.Close, so
                    // ToArray below can read the finished PDF.
                    PdfWriter.GetInstance(document, memoryStream).CloseStream = false;
                    document.Open();
                    // bodyFont (10 pt) sets the body text; font (12 pt) sets the title and headings.
                    bodyFont = FontFactory.GetFont("Arial", 10);
                    font = FontFactory.GetFont("Arial", 12);
                    document.Add(new Paragraph("CUSTOMER BAA AGREEMENT", font) { Alignment = Element.ALIGN_CENTER });
                    document.Add(Chunk.Newline);
                    // Splitting on tabs and newlines and dropping empty entries turns each line of
                    // terms text into its own paragraph.
                    foreach (var splitedText in termsText.Split(new[] { "\t", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        oneLine = splitedText.Trim();
                        if (!string.IsNullOrEmpty(oneLine))
                        {
                            // Lines starting with one of these upper-case words are set in the
                            // larger font with more space around them. All other lines use the 10
                            // pt font.
                            if (oneLine.StartsWith("SERVICES") || oneLine.StartsWith("RESPONSIBLE") || oneLine.StartsWith("COMPENSATION") || oneLine.StartsWith("COORDINATION") || oneLine.StartsWith("OWNERSHIP"))
                            {
                                document.Add(new Paragraph(oneLine, font)
                                {
                                    SpacingBefore = 6f,
                                    SpacingAfter = 4f
                                });
                            }
                            else
                            {
                                document.Add(new Paragraph(oneLine, bodyFont)
                                {
                                    SpacingBefore = 2f,
                                    SpacingAfter = 2f
                                });
                            }
                        }
                    }

                    document.Add(Chunk.Newline);

                    // Two equal columns over 80% of the page width: the vendor signs on the left
                    // and the merchant on the right.
                    table = new PdfPTable(2)
                    {
                        WidthPercentage = 80
                    };
                    table.SetWidths(new float[] { 1f, 1f }); // Equal Widths

                    // VENDOR SIGN
                    cell = new PdfPCell
                    {
                        Border = 0
                    };
                    cell.AddElement(new Paragraph(AppBranding.GetVendor(), font));
                    if (System.IO.File.Exists(LogoFilePath))
                    {
                        var logoImg = iTextSharp.text.Image.GetInstance(LogoFilePath);
                        // ScaleToFit keeps the aspect ratio inside a 180 by 60 point box.
                        logoImg.ScaleToFit(180f, 60f); // Adjust width/height
                        cell.AddElement(logoImg);
                    }
                    cell.AddElement(new Paragraph("Name: " + AppBranding.GetBaaSignerName(), bodyFont));
                    cell.AddElement(new Paragraph("Title: " + AppBranding.GetBaaSignerDesignation(), bodyFont));
                    currentTime = DateTime.Now;
                    cell.AddElement(new Paragraph("Date: " + currentTime.ToString("MM-dd-yyyy - hh:mm:ss.fff tt"), bodyFont));
                    table.AddCell(cell);

                    // MERCHANT SIGN
                    cell1 = new PdfPCell
                    {
                        Border = 0
                    };
                    cell1.AddElement(new Paragraph(businessName, font));
                    if (System.IO.File.Exists(ClientSignatureFilePath))
                    {
                        var ClientBmp = iTextSharp.text.Image.GetInstance(ClientSignatureFilePath);
                        // The 484 by 72 capture is scaled by min(180/484, 60/72), which is about
                        // 0.372, giving roughly 180 by 27 points.
                        ClientBmp.ScaleToFit(180f, 60f); // Adjust width/height
                        cell1.AddElement(ClientBmp);
                    }
                    cell1.AddElement(new Paragraph("Name: " + txtSignedName.Text?.Trim(), bodyFont));
                    cell1.AddElement(new Paragraph("Title: " + txtSignerTitle.Text?.Trim(), bodyFont));
                    // Each signer's date is read separately when its cell is built, so the two can
                    // differ by a few milliseconds.
                    currentTime = DateTime.Now;
                    cell1.AddElement(new Paragraph("Date: " + currentTime.ToString("MM-dd-yyyy - hh:mm:ss.fff tt"), bodyFont));
                    table.AddCell(cell1);

                    document.Add(table);

                    document.NewPage();

                    document.Add(new Paragraph("PAYMENT CONTROL AND AUTHORITY", font)
                    {
                        Alignment = Element.ALIGN_LEFT
                    });

                    document.Add(Chunk.Newline);
                    document.Add(new Paragraph(auditLine, bodyFont));

                    // Close finishes writing the PDF into memoryStream. Reading the bytes before
                    // this point would give an incomplete file.
                    document.Close();

                    var clientSignedPdf = memoryStream.ToArray();
                    // The upload runs inside PDF generation, so any exception before this point
                    // leaves UploadSucceeded unchanged.
                    this.UploadSucceeded = UploadClientSignedPdf(clientSignedPdf);
                }
                finally
                {
                    document.Dispose();
                }
            }
            finally
            {
                memoryStream.Dispose();
            }
            return; 
        }
        catch (Exception ex)
        {
            // Failures are logged, not thrown, so BtnSave_Click only sees them through
            // UploadSucceeded.
            FileLogger.AppendLog("BAA PDF File generation issue", ex.ToString(), "ClientSignature",
                                 MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error,
                                 "Client Registration PDF File Generation issue.", true, true, FileLogger.LogCategory.Application);
        }
        finally
        {
            // Runs on every path, including failure, so neither temporary image stays in the
            // startup folder after a submit.
            DeleteImageFiles(Path.Combine(Application.StartupPath, "AppLogo.png"));
            DeleteImageFiles(Path.Combine(Application.StartupPath, "BAASignature.bmp"));
        }
    }

    /// <summary>
    /// Deletes a temporary image file.
    /// </summary>
    /// <param name="filePath"></param>
    private static void DeleteImageFiles(string filePath)
    {
        try
        {
            // A missing file is skipped without error. Other delete failures, such as a locked
            // file, are logged as warnings.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
        catch (Exception ex)
        {
            FileLogger.AppendLog("Unable to delete files", ex.Message, "ClientSignature",
                "DeleteImageFiles", FileLogger.EventType.Warning,
                "Unable to Delete the Image file from " + filePath, true, true, FileLogger.LogCategory.Application);
        }
    }

    /// <summary>
    /// Gets the public IP address of this machine.
    /// </summary>
    /// <returns></returns>
    public static string GetPublicIpAddress()
    {
        var externalIpString = string.Empty;
        try
        {
            WebClient client = new WebClient();
            // Downloads a plain-text reply from a public IP lookup service. Any network failure
            // ends in the empty catch below.
            externalIpString = client.DownloadString(System.Configuration.ConfigurationManager.AppSettings["CheckIpURL"] ?? "https://checkip.example/");
            // Keeps the first dotted group of four numbers in the reply. With no match, Value is
            // an empty string, so the result is empty rather than null.
            externalIpString = new Regex(@"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}").Match(externalIpString).Value;
            client.Dispose();
        }
        catch (Exception)
        {
        }
        return externalIpString;
    }

    /// <summary>
    /// Gets the MAC address of a network interface.
    /// </summary>
    /// <returns></returns>
    public static PhysicalAddress GetMacAddress()
    {
        // Returns the hardware address of the first non-loopback interface that is up, or null if
        // there is none. Formatted into the audit line, that null becomes empty text.
        return NetworkInterface.GetAllNetworkInterfaces()
            .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .OrderByDescending(nic => nic.OperationalStatus == OperationalStatus.Up)          // prefer active interfaces
            .Select(nic => nic.GetPhysicalAddress())
            .FirstOrDefault();
    }

    // Redraw the typed signature when the signed name changes
    private void TxtSignedName_TextChanged(object sender, EventArgs e)
    {
        // In draw mode the typed name is not painted, so no repaint is needed.
        if (_isTypedSignature)
            signaturePanel.Refresh();
    }

    // Draws the signed name as a typed signature
    private void BlackPanel1_Paint(object sender, PaintEventArgs e)
    {
        try
        {
            // In draw mode this handler draws nothing, and only SignaturePanel_Paint shows
            // strokes.
            if (_isTypedSignature)
            {
                // Bigger Test For BAA Sign or Inidcate Signature
                Font font = new Font("Segoe Script", 40, FontStyle.Regular);

                // Reduce the font size until the text fits the panel width
                while (signaturePanel.Width < TextRenderer.MeasureText(txtSignedName.Text, font).Width)
                {
                    // Shrinks the font by 0.5 pt per step, starting from 40 pt. Empty text
                    // measures 0 wide, so it stays at 40.
                    using (Font larger = font)
                        font = new Font(larger.FontFamily, larger.Size - .5f, larger.Style);
                }

                Graphics g = e.Graphics;
                Brush b = new SolidBrush(Color.Black);
                // The y position is 72 / 2 − 50, which is −14, so the text box starts above the
                // panel and the large script glyphs land across its middle.
                g.DrawString(txtSignedName.Text, font, b, 20, signaturePanel.Height / 2 - 50);
                b.Dispose();
                font.Dispose();
            }
        }
        catch (Exception)
        {
            FileLogger.AppendLog("BAA Signature Pad Clear issue", string.Empty, "ClientSignature",
                                 MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info,
                                 "Signature Pad Paint info.", true, true, FileLogger.LogCategory.Application);
        }
    }

    // Switch between typed and drawn signature
    private void RbDrawSignature_CheckedChanged(object sender, EventArgs e)
    {
        // Only the draw option is wired. Both options share one panel, so this handler fires
        // whenever either of them is selected, and the mode always follows the draw option.
        _isTypedSignature = !rbDrawSignature.Checked;
        // Clearing on every switch means a capture never mixes drawn strokes with typed text.
        ClearContent();
    }

    private void BtnClose_Click(object sender, EventArgs e)
    {
        // Closing this way leaves DialogResult as None, which a modal caller sees as Cancel.
        UploadSucceeded = false;
        Close();
    }

    // Opens the terms of service preview in the browser
    private void LnkTermsOfService_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            // The preview still shows the terms when the field is blank, using a placeholder name.
            string businessName = string.IsNullOrWhiteSpace(txtBusinessName.Text) ? "Business Name" : txtBusinessName.Text.Trim();
            // The text is built in code with the name inserted, not read from any file.
            string tosMarkdown = GetToSFromAppFolder(businessName);
            string html = BuildToSHtml(tosMarkdown, businessName);
            // The same temp file name is used every time, so each preview overwrites the last one.
            string path = Path.Combine(Path.GetTempPath(), "BAA_ToS_Preview.html");
            File.WriteAllText(path, html, System.Text.Encoding.UTF8);
            // UseShellExecute opens the .html file with the system's default handler for that file
            // type.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            MessageBox.Show("Unable to open Terms of Service preview. " + ex.Message, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }

    private string GetToSFromAppFolder(string businessName)
    {
        // The business name and the vendor name from AppBranding are put directly into the text.
        // Lines starting with "#" become headings in BuildToSHtml.
        return "# Terms of Service (“Agreement”)\n"
 + "# Acceptance of Terms\n"
 + "By accessing/using this system, **(the platform)** you agree to these Terms of Service (the “Agreement”). If you do not agree, do not use the system, the apps and any related software.\n"
 + "# About the Platform\n"
 + "Our platform connects "
 + businessName
 + " and other parties and businesses (“Locations”), including Employers, Employee Resource Groups (“ERGs”), and Vendors, cashback, or reward service providers (“Providers”), and consumers (“Users”). \"Agreement\" means this Terms of Service. By using the platform, Users, Locations, Employers, ERGs, and Providers agree to comply with this Agreement and our payment, fee, cashback, and privacy practices as the case may be.\n"
 + "# Eligibility\n"
 + "- **You must be a legal participant and comply with the terms and conditions of participating vendors.**\n"
 + "- **Users/Locations/Employers/Providers represent that** they can lawfully participate and are capable of being bound by these terms.\n"
 + "- **Cross-Platform Compliance** Users, Locations, Employers, and/or Providers must comply with the terms and conditions of both the platform and third-party platforms through which they access the platform (the “Third Party Platform”).\n"
 + "# Rewards\n"
 + "a. Availability. Users must create an account, verify their personal contact information, individually and/or on behalf of a Location or Employer, and have an eligible, activated rewards card or payment method enrolled and approved by our platform or a Third Party Platform (a “Rewards Card”). Cashback instructions are reviewed periodically and are subject to change. Any changes will be provided to the users in advance prior to the change going into effect.\n"
 + "b. Reward Amounts. Rewards are issued/payment made on the Provider's behalf based on the dollar/currency transaction amounts, and do not include taxes, tips, or any other expenses paid. The amount of any Rewards may change at any time in our sole discretion.\n"
 + "c. Transactions in other currencies. For Transactions made in a currency other than the local currency of your country of residence, the local currency equivalent will be based on an exchange rate set by us (“Cashback Exchange Rate”), based on the applicable exchange rate set by any Provider(s) and notified to us, who may add a fixed loading fee and/or a margin to such rate.\n"
 + "d. **Partners and Other Locations**. By using the “BAA Survey & Rewards Program (Platform)” (“Service”), a User may allow third party businesses to send an “Offer” to join the Location’s cashback platform. You agree to use eligible Offers only as intended by the third party business.\n"
 + "e. **Integration with Vendor Systems.** The Survey may connect with vendor loyalty, WiFi, and CRM systems to validate participation and send automated communications.\n"
 + "# Indemnification\n"
 + "You hereby agree to defend, indemnify and hold harmless "
 + AppBranding.GetVendor()
 + " and its affiliates and related parties from and against any liability and costs, including attorneys’ fees and legal expenses, arising from your use of the platform.\n";
    }

    private string BuildToSHtml(string markdown, string businessName)
    {
        // Remove Markdown bold markers (**text**)
        var paragraphs = (markdown ?? string.Empty).Replace("**", "")
            .Split(new[] { "\n" }, StringSplitOptions.None)
            .Select(p => p.Trim())
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .ToList();
        // Builds one self-contained page with inline styles, so the preview needs no other files.
        var sb = new System.Text.StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\">");
        sb.Append("<title>Terms of Service \u2014 BAA Rewards Program</title>");
        sb.Append("<style>body{font-family:Arial;background:#f4f6f8;margin:0}.header{background:#1b5e20;color:#fff;padding:24px;border-radius:12px;margin:24px}.title{font-size:24px;font-weight:bold}");
        sb.Append(".logo{font-size:22px;font-weight:bold;margin-bottom:6px}.content{background:#fff;margin:24px;padding:32px;text-align:justify}");
        sb.Append(".footer{background:#34495e;color:#bdc3c7;text-align:center;padding:20px;font-size:12px;margin:24px;border-radius:12px}.tos-content p{margin:0 0 12px 0;line-height:1.7}</style></head><body>");
        sb.Append("<div class=\"header\">");
        sb.Append("<div class=\"logo\">CRM BRIDGE</div>");
        sb.Append("<div class=\"title\">Terms of Service</div></div>");
        sb.Append("<div class=\"content tos-content\">");

        for (int i = 0; i < paragraphs.Count; i++)
        {
            var paragraph = paragraphs[i];
            // Each line is HTML-encoded, so a business name containing characters such as < or &
            // shows as text and cannot change the page markup.
            var encodedParagraph = System.Net.WebUtility.HtmlEncode(paragraph);
            // The first non-empty line always becomes the main heading. Later lines starting with
            // "#" become subheadings and keep the "#".
            if (i == 0)
            {
                sb.Append("<h1>").Append(encodedParagraph).Append("</h1>");
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(paragraph, @"^\s*(#)") || paragraph == "Terms of Service")
            {
                sb.Append("<h2>").Append(encodedParagraph).Append("</h2>");
            }
            else
            {
                sb.Append("<p>").Append(encodedParagraph).Append("</p>");
            }
        }
        sb.Append("</div><div class=\"footer\">Terms of Service \u2014 BAA Rewards Program</div></body></html>");
        return sb.ToString();

    }

    #region windows generator code


    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        // components owns the ErrorProvider created in InitializeComponent, so it is released
        // together with the form.
        if (disposing && components != null)
            components.Dispose();
        // The base class disposes the child controls.
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaaUploadForm));
        this.signaturePanel = new System.Windows.Forms.Panel();
        this.clearSignatureLink = new System.Windows.Forms.LinkLabel();
        this.btnSave = new System.Windows.Forms.Button();
        this.btnClose = new System.Windows.Forms.Button();
        this.lblSignature = new System.Windows.Forms.Label();
        this.txtBusinessName = new System.Windows.Forms.TextBox();
        this.lblBusinessName = new System.Windows.Forms.Label();
        this.txtAddress = new System.Windows.Forms.TextBox();
        this.lblAddress = new System.Windows.Forms.Label();
        this.txtCity = new System.Windows.Forms.TextBox();
        this.lblCity = new System.Windows.Forms.Label();
        this.txtState = new System.Windows.Forms.TextBox();
        this.lblState = new System.Windows.Forms.Label();
        this.txtZip = new System.Windows.Forms.TextBox();
        this.lblZip = new System.Windows.Forms.Label();
        this.txtEmail = new System.Windows.Forms.TextBox();
        this.lblEmail = new System.Windows.Forms.Label();
        this.txtSignedName = new System.Windows.Forms.TextBox();
        this.lblSignedName = new System.Windows.Forms.Label();
        this.panel1 = new System.Windows.Forms.Panel();
        this.headerPanel = new System.Windows.Forms.Panel();
        this.lblTitle = new System.Windows.Forms.Label();
        this.businessInfoGroup = new System.Windows.Forms.GroupBox();
        this.payeeInfoGroup = new System.Windows.Forms.GroupBox();
        this.lblSignerTitle = new System.Windows.Forms.Label();
        this.txtSignerTitle = new System.Windows.Forms.TextBox();
        this.signatureGroup = new System.Windows.Forms.GroupBox();
        this.pnlSignatureMode = new System.Windows.Forms.Panel();
        this.rbTypeSignature = new System.Windows.Forms.RadioButton();
        this.rbDrawSignature = new System.Windows.Forms.RadioButton();
        this.agreementPanel = new System.Windows.Forms.Panel();
        this.chkAgree = new System.Windows.Forms.CheckBox();
        this.lblAgree = new System.Windows.Forms.Label();
        this.lnkTermsOfService = new System.Windows.Forms.LinkLabel();
        this.ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
        this.lblRequiredNote = new System.Windows.Forms.Label();
        this.lblStatus = new System.Windows.Forms.Label();
        this.panel1.SuspendLayout();
        this.headerPanel.SuspendLayout();
        this.businessInfoGroup.SuspendLayout();
        this.payeeInfoGroup.SuspendLayout();
        this.signatureGroup.SuspendLayout();
        this.pnlSignatureMode.SuspendLayout();
        this.agreementPanel.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).BeginInit();
        this.SuspendLayout();

        // 
        // Signature panel
        // 
        this.signaturePanel.BackColor = System.Drawing.Color.White;
        this.signaturePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.signaturePanel.Location = new System.Drawing.Point(12, 43);
        this.signaturePanel.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.signaturePanel.Name = "signaturePanel";
        this.signaturePanel.Size = new System.Drawing.Size(484, 72);
        this.signaturePanel.TabIndex = 8;
        this.signaturePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.BlackPanel1_Paint);

        // 
        // Clear link for the signature pad
        // 
        this.clearSignatureLink.ActiveLinkColor = System.Drawing.Color.FromArgb(0, 100, 180);
        this.clearSignatureLink.AutoSize = true;
        this.clearSignatureLink.Font = new System.Drawing.Font("Arial", 9F);
        this.clearSignatureLink.LinkColor = System.Drawing.Color.FromArgb(0, 120, 212);
        this.clearSignatureLink.Location = new System.Drawing.Point(452, 120);
        this.clearSignatureLink.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.clearSignatureLink.Name = "clearSignatureLink";
        this.clearSignatureLink.Size = new System.Drawing.Size(40, 14);
        this.clearSignatureLink.TabIndex = 1;
        this.clearSignatureLink.TabStop = true;
        this.clearSignatureLink.Text = "Clear";
        this.clearSignatureLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ClearSignatureLink_LinkClicked);

        // 
        // Submit button
        // 
        this.btnSave.BackColor = System.Drawing.Color.FromArgb(0, 120, 212);
        this.btnSave.Cursor = System.Windows.Forms.Cursors.Hand;
        this.btnSave.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(0, 100, 180);
        this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.btnSave.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
        this.btnSave.ForeColor = System.Drawing.Color.White;
        this.btnSave.Location = new System.Drawing.Point(454, 639);
        this.btnSave.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.btnSave.Name = "btnSave";
        this.btnSave.Size = new System.Drawing.Size(96, 32);
        this.btnSave.TabIndex = 10;
        this.btnSave.Text = "Submit";
        this.btnSave.UseVisualStyleBackColor = false;
        this.btnSave.Click += new System.EventHandler(this.BtnSave_Click);

        // 
        // Close button
        // 
        this.btnClose.BackColor = System.Drawing.Color.FromArgb(158, 158, 158);
        this.btnClose.Cursor = System.Windows.Forms.Cursors.Hand;
        this.btnClose.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(117, 117, 117);
        this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.btnClose.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
        this.btnClose.ForeColor = System.Drawing.Color.White;
        this.btnClose.Location = new System.Drawing.Point(345, 639);
        this.btnClose.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new System.Drawing.Size(96, 32);
        this.btnClose.TabIndex = 11;
        this.btnClose.Text = "Cancel";
        this.btnClose.UseVisualStyleBackColor = false;
        this.btnClose.Click += new System.EventHandler(this.BtnClose_Click);

        // 
        // Signature label
        // 
        this.lblSignature.AutoSize = true;
        this.lblSignature.Font = new System.Drawing.Font("Arial", 9.5F);
        this.lblSignature.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.lblSignature.Location = new System.Drawing.Point(12, 24);
        this.lblSignature.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.lblSignature.Name = "lblSignature";
        this.lblSignature.Size = new System.Drawing.Size(193, 16);
        this.lblSignature.TabIndex = 0;
        this.lblSignature.Text = "Signature: *";

        // 
        // Business name text
        // 
        this.txtBusinessName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.txtBusinessName.Font = new System.Drawing.Font("Arial", 10F);
        this.txtBusinessName.Location = new System.Drawing.Point(12, 43);
        this.txtBusinessName.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.txtBusinessName.Name = "txtBusinessName";
        this.txtBusinessName.Size = new System.Drawing.Size(484, 24);
        this.txtBusinessName.TabIndex = 0;

        // 
        // Business name label
        // 
        this.lblBusinessName.AutoSize = true;
        this.lblBusinessName.Font = new System.Drawing.Font("Arial", 9.5F);
        this.lblBusinessName.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.lblBusinessName.Location = new System.Drawing.Point(12, 24);
        this.lblBusinessName.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.lblBusinessName.Name = "lblBusinessName";
        this.lblBusinessName.Size = new System.Drawing.Size(102, 16);
        this.lblBusinessName.TabIndex = 0;
        this.lblBusinessName.Text = "Business Name: *";

        // 
        // Address text
        // 
        this.txtAddress.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.txtAddress.Font = new System.Drawing.Font("Arial", 10F);
        this.txtAddress.Location = new System.Drawing.Point(12, 91);
        this.txtAddress.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.txtAddress.Name = "txtAddress";
        this.txtAddress.Size = new System.Drawing.Size(484, 24);
        this.txtAddress.TabIndex = 1;

        // 
        // Address label
        // 
        this.lblAddress.AutoSize = true;
        this.lblAddress.Font = new System.Drawing.Font("Arial", 9.5F);
        this.lblAddress.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.lblAddress.Location = new System.Drawing.Point(12, 72);
        this.lblAddress.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.lblAddress.Name = "lblAddress";
        this.lblAddress.Size = new System.Drawing.Size(59, 16);
        this.lblAddress.TabIndex = 1;
        this.lblAddress.Text = "Address: *";

        // 
        // City text
        // 
        this.txtCity.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.txtCity.Font = new System.Drawing.Font("Arial", 10F);
        this.txtCity.Location = new System.Drawing.Point(12, 139);
        this.txtCity.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.txtCity.Name = "txtCity";
        this.txtCity.Size = new System.Drawing.Size(200, 24);
        this.txtCity.TabIndex = 2;

        // 
        // City label
        // 
        this.lblCity.AutoSize = true;
        this.lblCity.Font = new System.Drawing.Font("Arial", 9.5F);
        this.lblCity.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.lblCity.Location = new System.Drawing.Point(12, 120);
        this.lblCity.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.lblCity.Name = "lblCity";
        this.lblCity.Size = new System.Drawing.Size(33, 16);
        this.lblCity.TabIndex = 2;
        this.lblCity.Text = "City: *";

        // 
        // State text
        // 
        this.txtState.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.txtState.Font = new System.Drawing.Font("Arial", 10F);
        this.txtState.Location = new System.Drawing.Point(224, 139);
        this.txtState.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.txtState.Name = "txtState";
        this.txtState.Size = new System.Drawing.Size(120, 24);
        this.txtState.TabIndex = 3;

        // 
        // State label
        // 
        this.lblState.AutoSize = true;
        this.lblState.Font = new System.Drawing.Font("Arial", 9.5F);
        this.lblState.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.lblState.Location = new System.Drawing.Point(224, 120);
        this.lblState.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.lblState.Name = "lblState";
        this.lblState.Size = new System.Drawing.Size(44, 16);
        this.lblState.TabIndex = 3;
        this.lblState.Text = "State: *";

        // 
        // Zip text
        // 
        this.txtZip.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.txtZip.Font = new System.Drawing.Font("Arial", 10F);
        this.txtZip.Location = new System.Drawing.Point(356, 139);
        this.txtZip.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.txtZip.Name = "txtZip";
        this.txtZip.Size = new System.Drawing.Size(140, 24);
        this.txtZip.TabIndex = 4;

        // 
        // Zip label
        // 
        this.lblZip.AutoSize = true;
        this.lblZip.Font = new System.Drawing.Font("Arial", 9.5F);
        this.lblZip.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.lblZip.Location = new System.Drawing.Point(356, 120);
        this.lblZip.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.lblZip.Name = "lblZip";
        this.lblZip.Size = new System.Drawing.Size(59, 16);
        this.lblZip.TabIndex = 4;
        this.lblZip.Text = "Zip: *";

        // 
        // Email text
        // 
        this.txtEmail.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.txtEmail.Font = new System.Drawing.Font("Arial", 10F);
        this.txtEmail.Location = new System.Drawing.Point(12, 43);
        this.txtEmail.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.txtEmail.Name = "txtEmail";
        this.txtEmail.Size = new System.Drawing.Size(484, 24);
        this.txtEmail.TabIndex = 5;

        // 
        // Email label
        // 
        this.lblEmail.AutoSize = true;
        this.lblEmail.Font = new System.Drawing.Font("Arial", 9.5F);
        this.lblEmail.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.lblEmail.Location = new System.Drawing.Point(12, 24);
        this.lblEmail.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.lblEmail.Name = "lblEmail";
        this.lblEmail.Size = new System.Drawing.Size(97, 16);
        this.lblEmail.TabIndex = 0;
        this.lblEmail.Text = "Email: *";

        // 
        // Signed name text
        // 
        this.txtSignedName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.txtSignedName.Font = new System.Drawing.Font("Arial", 10F);
        this.txtSignedName.Location = new System.Drawing.Point(12, 91);
        this.txtSignedName.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.txtSignedName.Name = "txtSignedName";
        this.txtSignedName.Size = new System.Drawing.Size(484, 24);
        this.txtSignedName.TabIndex = 6;
        this.txtSignedName.TextChanged += new System.EventHandler(this.TxtSignedName_TextChanged);

        // 
        // Signed name label
        // 
        this.lblSignedName.AutoSize = true;
        this.lblSignedName.Font = new System.Drawing.Font("Arial", 9.5F);
        this.lblSignedName.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.lblSignedName.Location = new System.Drawing.Point(12, 72);
        this.lblSignedName.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.lblSignedName.Name = "lblSignedName";
        this.lblSignedName.Size = new System.Drawing.Size(119, 16);
        this.lblSignedName.TabIndex = 1;
        this.lblSignedName.Text = "Signed Name: *";

        // 
        // Main container panel
        // 
        this.panel1.BackColor = System.Drawing.Color.White;
        this.panel1.Controls.Add(this.headerPanel);
        this.panel1.Controls.Add(this.businessInfoGroup);
        this.panel1.Controls.Add(this.payeeInfoGroup);
        this.panel1.Controls.Add(this.signatureGroup);
        this.panel1.Controls.Add(this.agreementPanel);
        this.panel1.Location = new System.Drawing.Point(10, 10);
        this.panel1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.panel1.Name = "panel1";
        this.panel1.Size = new System.Drawing.Size(541, 622);
        this.panel1.TabIndex = 0;

        // 
        // Header section with title
        // 
        this.headerPanel.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
        this.headerPanel.Controls.Add(this.lblTitle);
        this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
        this.headerPanel.Location = new System.Drawing.Point(0, 0);
        this.headerPanel.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.headerPanel.Name = "headerPanel";
        this.headerPanel.Size = new System.Drawing.Size(541, 48);
        this.headerPanel.TabIndex = 0;

        // 
        // Title label
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold);
        this.lblTitle.ForeColor = System.Drawing.Color.White;
        this.lblTitle.Location = new System.Drawing.Point(16, 12);
        this.lblTitle.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(341, 23);
        this.lblTitle.TabIndex = 0;
        this.lblTitle.Text = "Terms of Service - BAA Rewards Program";

        // 
        // Business info group
        // 
        this.businessInfoGroup.Controls.Add(this.lblBusinessName);
        this.businessInfoGroup.Controls.Add(this.txtBusinessName);
        this.businessInfoGroup.Controls.Add(this.lblAddress);
        this.businessInfoGroup.Controls.Add(this.txtAddress);
        this.businessInfoGroup.Controls.Add(this.lblCity);
        this.businessInfoGroup.Controls.Add(this.txtCity);
        this.businessInfoGroup.Controls.Add(this.lblState);
        this.businessInfoGroup.Controls.Add(this.txtState);
        this.businessInfoGroup.Controls.Add(this.lblZip);
        this.businessInfoGroup.Controls.Add(this.txtZip);
        this.businessInfoGroup.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
        this.businessInfoGroup.ForeColor = System.Drawing.Color.Black;
        this.businessInfoGroup.Location = new System.Drawing.Point(16, 52);
        this.businessInfoGroup.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.businessInfoGroup.Name = "businessInfoGroup";
        this.businessInfoGroup.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.businessInfoGroup.Size = new System.Drawing.Size(509, 179);
        this.businessInfoGroup.TabIndex = 1;
        this.businessInfoGroup.TabStop = false;
        this.businessInfoGroup.Text = "Authorized User Information";

        // 
        // Signer info group
        // 
        this.payeeInfoGroup.Controls.Add(this.lblEmail);
        this.payeeInfoGroup.Controls.Add(this.txtEmail);
        this.payeeInfoGroup.Controls.Add(this.lblSignedName);
        this.payeeInfoGroup.Controls.Add(this.txtSignedName);
        this.payeeInfoGroup.Controls.Add(this.lblSignerTitle);
        this.payeeInfoGroup.Controls.Add(this.txtSignerTitle);
        this.payeeInfoGroup.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
        this.payeeInfoGroup.ForeColor = System.Drawing.Color.Black;
        this.payeeInfoGroup.Location = new System.Drawing.Point(16, 238);
        this.payeeInfoGroup.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.payeeInfoGroup.Name = "payeeInfoGroup";
        this.payeeInfoGroup.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.payeeInfoGroup.Size = new System.Drawing.Size(509, 176);
        this.payeeInfoGroup.TabIndex = 2;
        this.payeeInfoGroup.TabStop = false;
        this.payeeInfoGroup.Text = "Merchant Information";

        // 
        // Signer title label
        // 
        this.lblSignerTitle.AutoSize = true;
        this.lblSignerTitle.Font = new System.Drawing.Font("Arial", 9.5F);
        this.lblSignerTitle.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.lblSignerTitle.Location = new System.Drawing.Point(12, 120);
        this.lblSignerTitle.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.lblSignerTitle.Name = "lblSignerTitle";
        this.lblSignerTitle.Size = new System.Drawing.Size(112, 16);
        this.lblSignerTitle.TabIndex = 2;
        this.lblSignerTitle.Text = "Title: *";

        // 
        // Signer title text
        // 
        this.txtSignerTitle.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.txtSignerTitle.Font = new System.Drawing.Font("Arial", 10F);
        this.txtSignerTitle.Location = new System.Drawing.Point(12, 139);
        this.txtSignerTitle.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.txtSignerTitle.Name = "txtSignerTitle";
        this.txtSignerTitle.Size = new System.Drawing.Size(484, 24);
        this.txtSignerTitle.TabIndex = 7;

        // 
        // Signature group
        // 
        this.signatureGroup.Controls.Add(this.lblSignature);
        this.signatureGroup.Controls.Add(this.signaturePanel);
        this.signatureGroup.Controls.Add(this.clearSignatureLink);
        this.signatureGroup.Controls.Add(this.pnlSignatureMode);
        this.signatureGroup.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
        this.signatureGroup.ForeColor = System.Drawing.Color.Black;
        this.signatureGroup.Location = new System.Drawing.Point(16, 420);
        this.signatureGroup.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.signatureGroup.Name = "signatureGroup";
        this.signatureGroup.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.signatureGroup.Size = new System.Drawing.Size(509, 152);
        this.signatureGroup.TabIndex = 3;
        this.signatureGroup.TabStop = false;
        this.signatureGroup.Text = "Signature";

        // 
        // Signature mode panel
        // 
        this.pnlSignatureMode.Controls.Add(this.rbTypeSignature);
        this.pnlSignatureMode.Controls.Add(this.rbDrawSignature);
        this.pnlSignatureMode.Location = new System.Drawing.Point(12, 120);
        this.pnlSignatureMode.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.pnlSignatureMode.Name = "pnlSignatureMode";
        this.pnlSignatureMode.Size = new System.Drawing.Size(320, 24);
        this.pnlSignatureMode.TabIndex = 2;

        // 
        // Typed signature option
        // 
        this.rbTypeSignature.AutoSize = true;
        this.rbTypeSignature.Checked = true;
        this.rbTypeSignature.Font = new System.Drawing.Font("Arial", 9.5F);
        this.rbTypeSignature.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.rbTypeSignature.Location = new System.Drawing.Point(1, 2);
        this.rbTypeSignature.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.rbTypeSignature.Name = "rbTypeSignature";
        this.rbTypeSignature.Size = new System.Drawing.Size(130, 20);
        this.rbTypeSignature.TabIndex = 0;
        this.rbTypeSignature.TabStop = true;
        this.rbTypeSignature.Text = "Type Signature";
        this.rbTypeSignature.UseVisualStyleBackColor = true;

        // 
        // Drawn signature option
        // 
        this.rbDrawSignature.AutoSize = true;
        this.rbDrawSignature.Font = new System.Drawing.Font("Arial", 9.5F);
        this.rbDrawSignature.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.rbDrawSignature.Location = new System.Drawing.Point(145, 2);
        this.rbDrawSignature.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.rbDrawSignature.Name = "rbDrawSignature";
        this.rbDrawSignature.Size = new System.Drawing.Size(120, 20);
        this.rbDrawSignature.TabIndex = 1;
        this.rbDrawSignature.Text = "Draw Signature";
        this.rbDrawSignature.UseVisualStyleBackColor = true;
        this.rbDrawSignature.CheckedChanged += new System.EventHandler(this.RbDrawSignature_CheckedChanged);

        // 
        // Bottom section
        // 
        this.agreementPanel.BackColor = System.Drawing.Color.FromArgb(255, 248, 225);
        this.agreementPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.agreementPanel.Controls.Add(this.chkAgree);
        this.agreementPanel.Controls.Add(this.lblAgree);
        this.agreementPanel.Controls.Add(this.lnkTermsOfService);
        this.agreementPanel.Location = new System.Drawing.Point(21, 581);
        this.agreementPanel.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.agreementPanel.Name = "agreementPanel";
        this.agreementPanel.Padding = new System.Windows.Forms.Padding(8, 8, 8, 8);
        this.agreementPanel.Size = new System.Drawing.Size(509, 29);
        this.agreementPanel.TabIndex = 5;

        // 
        // Agree checkbox
        // 
        this.chkAgree.AutoSize = true;
        this.chkAgree.Location = new System.Drawing.Point(10, 9);
        this.chkAgree.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.chkAgree.Name = "chkAgree";
        this.chkAgree.Size = new System.Drawing.Size(15, 14);
        this.chkAgree.TabIndex = 0;
        this.chkAgree.UseVisualStyleBackColor = true;

        // 
        // Agree label (non-clickable)
        // 
        this.lblAgree.AutoSize = true;
        this.lblAgree.Font = new System.Drawing.Font("Arial", 9.5F);
        this.lblAgree.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.lblAgree.Location = new System.Drawing.Point(28, 7);
        this.lblAgree.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.lblAgree.Name = "lblAgree";
        this.lblAgree.Size = new System.Drawing.Size(220, 16);
        this.lblAgree.TabIndex = 1;
        this.lblAgree.Text = "I agree to the Terms of Service *";

        // 
        // Terms of service link
        // 
        this.lnkTermsOfService.ActiveLinkColor = System.Drawing.Color.FromArgb(0, 100, 180);
        this.lnkTermsOfService.AutoSize = true;
        this.lnkTermsOfService.Font = new System.Drawing.Font("Arial", 9.5F);
        this.lnkTermsOfService.LinkColor = System.Drawing.Color.FromArgb(0, 120, 212);
        this.lnkTermsOfService.Location = new System.Drawing.Point(254, 7);
        this.lnkTermsOfService.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.lnkTermsOfService.Name = "lnkTermsOfService";
        this.lnkTermsOfService.Size = new System.Drawing.Size(208, 16);
        this.lnkTermsOfService.TabIndex = 2;
        this.lnkTermsOfService.TabStop = true;
        this.lnkTermsOfService.Text = "Terms of Service - BAA Rewards Program";
        this.lnkTermsOfService.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LnkTermsOfService_LinkClicked);

        // 
        // Error provider
        // 
        this.ErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
        this.ErrorProvider.ContainerControl = this;

        // 
        // Required note label
        // 
        this.lblRequiredNote.AutoSize = true;
        this.lblRequiredNote.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
        this.lblRequiredNote.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.lblRequiredNote.Location = new System.Drawing.Point(9, 644);
        this.lblRequiredNote.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.lblRequiredNote.Name = "lblRequiredNote";
        this.lblRequiredNote.Size = new System.Drawing.Size(54, 14);
        this.lblRequiredNote.TabIndex = 12;
        this.lblRequiredNote.Text = "* Required";

        // 
        // Status label
        // 
        this.lblStatus.AutoSize = true;
        this.lblStatus.Font = new System.Drawing.Font("Arial", 9F);
        this.lblStatus.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.lblStatus.Location = new System.Drawing.Point(59, 572);
        this.lblStatus.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.lblStatus.Name = "lblStatus";
        this.lblStatus.Size = new System.Drawing.Size(0, 14);
        this.lblStatus.TabIndex = 13;

        // 
        // Form
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        this.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
        this.ClientSize = new System.Drawing.Size(560, 676);
        this.Controls.Add(this.lblStatus);
        this.Controls.Add(this.lblRequiredNote);
        this.Controls.Add(this.btnClose);
        this.Controls.Add(this.btnSave);
        this.Controls.Add(this.panel1);
        this.Font = new System.Drawing.Font("Arial", 10F);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "BaaUploadForm";
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "BAA Signature";
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
        this.Load += new System.EventHandler(this.Wire);
        this.panel1.ResumeLayout(false);
        this.headerPanel.ResumeLayout(false);
        this.headerPanel.PerformLayout();
        this.businessInfoGroup.ResumeLayout(false);
        this.businessInfoGroup.PerformLayout();
        this.payeeInfoGroup.ResumeLayout(false);
        this.payeeInfoGroup.PerformLayout();
        this.signatureGroup.ResumeLayout(false);
        this.signatureGroup.PerformLayout();
        this.pnlSignatureMode.ResumeLayout(false);
        this.pnlSignatureMode.PerformLayout();
        this.agreementPanel.ResumeLayout(false);
        this.agreementPanel.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion
    #endregion
}
