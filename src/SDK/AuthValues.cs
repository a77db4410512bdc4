/*
 * Holds the result of a platform sign-in: the platform, the player's ids and ticket, and device
 * details. An SDK implementation fills it in and passes it to the Auth callback.
 */
namespace SDK
{
    public class AuthValues
    {
        public Platform Platform;
        public bool SkipServerValidation;
        public bool TryGuestId;

        public string Id;
        public string GuestId;
        public string Ticket;

        public string DeviceModel;
        public string DeviceId;
        public string OS;

        public override string ToString()
        {
            // Only Id and Platform are printed; the ticket, guest id and device fields are left
            // out.
            return string.Format("Id {0}, Platfrom {1}", Id, Platform);
        }

        /// <summary>
        /// Returns true only for Platform.Kartridge, Platform.GoG and Platform.ValdeTro, and false
        /// for every other platform.
        /// </summary>
        public bool UseIdAsToken()
        {
            return Platform == Platform.Kartridge
                || Platform == Platform.GoG
                || Platform == Platform.ValdeTro;
        }
    }
}
