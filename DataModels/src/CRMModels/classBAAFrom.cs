namespace DataModels.CRMModels
{
    public class classBAAFrom
    {
        public classBAAFrom()
        {
            IsBAAUploaded = false;
        }

        public bool IsBAAUploaded { get; set; }
    }
}
