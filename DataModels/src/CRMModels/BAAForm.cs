/*
 * Holds one flag telling whether a BAA has been uploaded; new instances start with it false.
 */
namespace DataModels.CRMModels
{
    public class BAAForm
    {
        public BAAForm()
        {
            IsBAAUploaded = false;
        }

        public bool IsBAAUploaded { get; set; }
    }
}
