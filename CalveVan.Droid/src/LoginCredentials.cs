/*
 * Holds a client number and security code, set through the constructor or its properties.
 */
namespace CalveVan.Droid
{
	public class LoginCredentials
	{
		public LoginCredentials ()
		{
		}

        public LoginCredentials(int clientno, string securitycode)
        {
            ClientNo = clientno;
            SecurityCode = securitycode;
        }

        public int ClientNo { get; set; }
		public string SecurityCode { get; set;}

    }
}
