/*
 * Loads branding settings once, on first use, and serves them through static getters, falling back
 * to built-in defaults for any blank field. Settings come first from a JSON file in the branding
 * subfolder. If that file is missing, unreadable or yields null, a few fields are read from an XML
 * file in the application folder, and if both fail an empty settings object is used. Every path
 * goes through ApplyDefaults, so the text getters never return a blank value, except
 * ProductVersion when the assembly version cannot be read. Icons, logos and images are looked up
 * on disk or decoded on every call rather than cached.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml.Linq;
using Newtonsoft.Json;

public static class AppBranding
{
    /// <summary>
    /// Cached result of LoadSettings; null until the first getter call, and never replaced after
    /// that.
    /// </summary>
    private static BrandingSettings settings;
    private static readonly string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
    private static readonly string brandingDirectory = Path.Combine(baseDirectory, ResourceStrings.jp(1185619042));
    /// <summary>
    /// Guards the first load so that concurrent callers build the settings only once.
    /// </summary>
    private static readonly object syncRoot = new object();
    /// <summary>
    /// Fallback for GetPrimaryColor when the configured colour string cannot be parsed.
    /// </summary>
    private static readonly Color defaultPrimaryColor = Color.FromArgb(0, 120, 215);

    /// <summary>
    /// Double-checked locking: the unlocked check serves every call after the first, and the check
    /// inside the lock stops a thread that waited on the lock from loading a second time.
    /// </summary>
    private static BrandingSettings GetSettings()
    {
        if (settings != null)
        {
            return settings;
        }
        lock (syncRoot)
        {
            if (settings != null)
            {
                return settings;
            }
            settings = LoadSettings();
        }
        return settings;
    }

    /// <summary>
    /// Tries the JSON file, then the XML file, then an empty object; an exception from one source
    /// is swallowed and the next source is tried.
    /// </summary>
    private static BrandingSettings LoadSettings()
    {
        try
        {
            var filePath = Path.Combine(brandingDirectory, ResourceStrings.jp(1185619059));
            if (File.Exists(filePath))
            {
                // File text that deserializes to null, such as a bare JSON null, falls through to
                // the XML source.
                var deserializeObject = JsonConvert.DeserializeObject<BrandingSettings>(File.ReadAllText(filePath));
                if (deserializeObject != null)
                {
                    return ApplyDefaults(deserializeObject);
                }
            }
        }
        catch (Exception)
        {
        }
        try
        {
            var xmlFilePath = Path.Combine(baseDirectory, ResourceStrings.jp(1185618959));
            if (File.Exists(xmlFilePath))
            {
                // Fields are read from direct children of the root element; a missing element
                // gives null through the null-conditional access, and ApplyDefaults then fills it.
                var root = XDocument.Load(xmlFilePath).Root;
                if (root != null)
                {
                    // Only four fields come from the XML, and ApplyDefaults always replaces the
                    // ProductVersion read here with the assembly version.
                    return ApplyDefaults(new BrandingSettings
                    {
                        AppName = root.Element(ResourceStrings.jp(1185618982))?.Value,
                        ProductVersion = root.Element(ResourceStrings.jp(1185618996))?.Value,
                        Publisher = root.Element(ResourceStrings.jp(1185620943))?.Value,
                        Website = root.Element(ResourceStrings.jp(1185620959))?.Value
                    });
                }
            }
        }
        catch (Exception)
        {
        }
        return ApplyDefaults(new BrandingSettings());
    }

    /// <summary>
    /// Fills each blank field in place and returns the same instance. Order matters: WindowTitle
    /// copies the already-defaulted AppName, Publisher copies the final Vendor, and ContactUrl is
    /// built from the final SupportEmail, so those lines must stay after the lines they read.
    /// </summary>
    private static BrandingSettings ApplyDefaults(BrandingSettings brandingSettings)
    {
        brandingSettings.AppName = IsBlank(brandingSettings.AppName) ? ResourceStrings.jp(1185619113) : brandingSettings.AppName;
        brandingSettings.WindowTitle = IsBlank(brandingSettings.WindowTitle) ? brandingSettings.AppName : brandingSettings.WindowTitle;
        brandingSettings.Vendor = IsBlank(brandingSettings.Vendor) ? ResourceStrings.jp(1185620961) : brandingSettings.Vendor;
        brandingSettings.Publisher = IsBlank(brandingSettings.Publisher) ? brandingSettings.Vendor : brandingSettings.Publisher;
        brandingSettings.Website = IsBlank(brandingSettings.Website) ? ResourceStrings.jp(1185620977) : brandingSettings.Website;
        brandingSettings.SupportEmail = IsBlank(brandingSettings.SupportEmail) ? ResourceStrings.jp(1185620886) : brandingSettings.SupportEmail;
        brandingSettings.SupportPhone = IsBlank(brandingSettings.SupportPhone) ? ResourceStrings.jp(1185620907) : brandingSettings.SupportPhone;
        // Example: with ContactUrl blank, the result is the fixed prefix joined to SupportEmail,
        // which is either the configured address or the default one set on the line above.
        brandingSettings.ContactUrl = IsBlank(brandingSettings.ContactUrl) ? ResourceStrings.jp(1185620805) + brandingSettings.SupportEmail : brandingSettings.ContactUrl;
        // Any configured or XML version is overwritten here.
        brandingSettings.ProductVersion = GetAssemblyVersion();
        // Only the string is defaulted here; GetPrimaryColor parses it later.
        brandingSettings.PrimaryColor = IsBlank(brandingSettings.PrimaryColor) ? ResourceStrings.jp(1185620823) : brandingSettings.PrimaryColor;
        brandingSettings.BaaSignerName = IsBlank(brandingSettings.BaaSignerName) ? ResourceStrings.jp(1185620825) : brandingSettings.BaaSignerName;
        brandingSettings.BaaSignerDesignation = IsBlank(brandingSettings.BaaSignerDesignation) ? ResourceStrings.jp(1185620857) : brandingSettings.BaaSignerDesignation;
        return brandingSettings;
    }

    /// <summary>
    /// Blank means null, empty or whitespace only.
    /// </summary>
    private static bool IsBlank(string value)
    {
        return string.IsNullOrWhiteSpace(value);
    }

    private static string GetAssemblyVersion()
    {
        try
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return assembly?.GetName()?.Version?.ToString() ?? string.Empty;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    public static string GetAppName()
    {
        return GetSettings().AppName;
    }

    public static string GetWindowTitle()
    {
        return GetSettings().WindowTitle;
    }

    public static string GetVendor()
    {
        return GetSettings().Vendor;
    }

    public static string GetPublisher()
    {
        return GetSettings().Publisher;
    }

    public static string GetWebsite()
    {
        return GetSettings().Website;
    }

    public static string GetContactUrl()
    {
        return GetSettings().ContactUrl;
    }

    public static string GetSupportEmail()
    {
        return GetSettings().SupportEmail;
    }

    public static string GetSupportPhone()
    {
        return GetSettings().SupportPhone;
    }

    public static string GetProductVersion()
    {
        return GetSettings().ProductVersion;
    }

    public static string GetBaaSignerName()
    {
        return GetSettings().BaaSignerName;
    }

    public static string GetBaaSignerDesignation()
    {
        return GetSettings().BaaSignerDesignation;
    }

    /// <summary>
    /// ColorTranslator.FromHtml accepts forms such as "#0078D7" or a colour name; if the stored
    /// value throws while being parsed, the default colour is returned.
    /// </summary>
    public static Color GetPrimaryColor()
    {
        try
        {
            var primaryColor = GetSettings().PrimaryColor;
            if (!IsBlank(primaryColor))
            {
                return ColorTranslator.FromHtml(primaryColor.Trim());
            }
        }
        catch (Exception)
        {
        }
        return defaultPrimaryColor;
    }

    /// <summary>
    /// Scales each RGB channel to 78 percent and truncates, keeping alpha. For example, 0,120,215
    /// becomes 0,93,167.
    /// </summary>
    public static Color GetDarkPrimaryColor()
    {
        var primaryColor = GetPrimaryColor();
        return Color.FromArgb(primaryColor.A, (int)(primaryColor.R * 0.78), (int)(primaryColor.G * 0.78), (int)(primaryColor.B * 0.78));
    }

    /// <summary>
    /// Returns the first candidate file that exists and loads as an icon, trying them in the order
    /// listed; a file that throws is skipped. If none works, the icon associated with the running
    /// executable is used, or null if that also fails, so callers must check for null.
    /// </summary>
    public static Icon GetAppIcon()
    {
        var filePaths = new string[]
        {
            Path.Combine(brandingDirectory, ResourceStrings.jp(1185620766)),
            Path.Combine(baseDirectory, ResourceStrings.jp(1185620768)),
            Path.Combine(baseDirectory, ResourceStrings.jp(1185620793)),
            Path.Combine(baseDirectory, ResourceStrings.jp(1185620682))
        };
        foreach (var filePath in filePaths)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    return new Icon(filePath);
                }
            }
            catch (Exception)
            {
            }
        }
        try
        {
            return Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Uses the same first-match search as GetAppIcon over three candidates and returns null when
    /// none exists or loads. Image.FromFile keeps the file locked while the returned image is
    /// alive.
    /// </summary>
    public static Image GetAppLogo()
    {
        var filePaths = new string[]
        {
            Path.Combine(brandingDirectory, ResourceStrings.jp(1185620699)),
            Path.Combine(brandingDirectory, ResourceStrings.jp(1185620716)),
            Path.Combine(baseDirectory, ResourceStrings.jp(1185620733))
        };
        foreach (var filePath in filePaths)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    return Image.FromFile(filePath);
                }
            }
            catch (Exception)
            {
            }
        }
        return null;
    }

    /// <summary>
    /// Only checks that the Base64 text is non-blank; GetAppNameImage can still return null if the
    /// text does not decode to an image.
    /// </summary>
    public static bool HasAppNameImage()
    {
        return !IsBlank(GetSettings().AppNameImageBase64);
    }

    public static Image GetAppNameImage()
    {
        return DecodeBase64Image(GetSettings().AppNameImageBase64, ResourceStrings.jp(1185620630));
    }

    /// <summary>
    /// Accepts plain Base64, or text that starts with a fixed prefix and contains a comma after the
    /// first character; in the second case everything up to and including the first comma is
    /// dropped. Returns null on blank input or on any decoding or image failure.
    /// </summary>
    private static Image DecodeBase64Image(string base64, string imageName)
    {
        if (IsBlank(base64))
        {
            return null;
        }
        try
        {
            var s = base64.Trim();
            var commaIndex = s.IndexOf(',');
            if (s.StartsWith(ResourceStrings.jp(1185620653), StringComparison.OrdinalIgnoreCase) && commaIndex > 0)
            {
                s = s.Substring(commaIndex + 1);
            }
            using (var memoryStream = new MemoryStream(Convert.FromBase64String(s)))
            using (var image = Image.FromStream(memoryStream))
            {
                // GDI+ needs the source stream to stay open for the life of an image created from
                // it. Redrawing onto a new 32-bit ARGB bitmap lets the stream and the source image
                // be disposed when the using blocks end.
                var bitmap = new Bitmap(image.Width, image.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                }
                return bitmap;
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Prefers the stored signature image. If that is blank or fails to decode, one is drawn from
    /// the signer name and designation, which ApplyDefaults has already made non-blank.
    /// </summary>
    public static Image GetSignatureImage()
    {
        var image = DecodeBase64Image(GetSettings().BaaSignatureImageBase64, ResourceStrings.jp(1185620657));
        if (image != null)
        {
            return image;
        }
        return RenderSignature(GetSettings().BaaSignerName, GetSettings().BaaSignerDesignation);
    }

    /// <summary>
    /// Draws on a white 400 by 120 bitmap: the name in a 32-pixel font in the band from y 10 to 70,
    /// and the designation in 14-pixel italics from y 75 to 105. Each is kept on one line and cut
    /// with an ellipsis if it is wider than 380 pixels. The caller owns the returned bitmap.
    /// </summary>
    private static Image RenderSignature(string signerName, string signerDesignation)
    {
        Bitmap bitmap = new Bitmap(400, 120, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        using (var graphics = Graphics.FromImage(bitmap))
        {
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            graphics.Clear(Color.White);
            using (var font = new Font(ResourceStrings.jp(1185620563), 32f, FontStyle.Regular, GraphicsUnit.Pixel))
            using (var font2 = new Font(ResourceStrings.jp(1185617988), 14f, FontStyle.Italic, GraphicsUnit.Pixel))
            using (var brush = new SolidBrush(Color.Black))
            {
                RectangleF layoutRectangle = new RectangleF(10f, 10f, 380f, 60f);
                RectangleF layoutRectangle2 = new RectangleF(10f, 75f, 380f, 30f);
                var format = new StringFormat
                {
                    Alignment = StringAlignment.Near,
                    LineAlignment = StringAlignment.Center,
                    Trimming = StringTrimming.EllipsisCharacter,
                    FormatFlags = StringFormatFlags.NoWrap
                };
                graphics.DrawString(signerName ?? string.Empty, font, brush, layoutRectangle, format);
                graphics.DrawString(signerDesignation ?? string.Empty, font2, brush, layoutRectangle2, format);
                format.Dispose();
            }
        }
        return bitmap;
    }

    /// <summary>
    /// Shape of the JSON branding file. Newtonsoft matches JSON property names to these properties
    /// case-insensitively by default, and properties absent from the JSON stay null until
    /// ApplyDefaults fills them. The two image properties hold Base64 text.
    /// </summary>
    private sealed class BrandingSettings
    {
        public string AppName { get; set; }

        public string WindowTitle { get; set; }

        public string Vendor { get; set; }

        public string Publisher { get; set; }

        public string Website { get; set; }

        public string SupportEmail { get; set; }

        public string SupportPhone { get; set; }

        public string ContactUrl { get; set; }

        public string ProductVersion { get; set; }

        public string PrimaryColor { get; set; }

        public string BaaSignerName { get; set; }

        public string BaaSignerDesignation { get; set; }

        public string BaaSignatureImageBase64 { get; set; }

        public string AppNameImageBase64 { get; set; }
    }
}
