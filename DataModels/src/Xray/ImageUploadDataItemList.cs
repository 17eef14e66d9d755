/*
 * Carries one image upload record: the business location, a token, patient details and the image
 * as a Base64 string, with an override flag.
 */
namespace DataModels.Xray
{
    public class ImageUploadDataItemList
    {
        public string business_location_number { get; set; }
        public string p_token { get; set; }
        public string image_string_base64 { get; set; }
        public string patient_number { get; set; }
        public string image_name { get; set; }
        public string image_type { get; set; }
        public string image_date_taken { get; set; }
        public string patient_first_name { get; set; }
        public string patient_last_name { get; set; }
        /// <summary>
        /// The @ prefix lets the C# keyword override serve as the property name.
        /// </summary>
        public bool @override { get; set; }
    }
}
