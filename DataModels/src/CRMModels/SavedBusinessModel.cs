/*
 * Groups a business, a location and a user into one saved record.
 */
using DataModels.SysaRioModel;

namespace DataModels.CRMModels
{
    public class SavedBusinessModel
    {
        /// <summary>
        /// All three parts are created here, so a new instance has no null member until a caller
        /// assigns null to one.
        /// </summary>
        public SavedBusinessModel()
        {
            business = new Business();
            location = new Location();
            user = new User();
        }
        public Location location { get; set; }

        public Business business { get; set; }

        public User user { get; set; }


    }
}
