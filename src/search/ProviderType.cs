/*
 * Integer codes for directory and identity provider kinds, held as constants on a class rather
 * than an enum.
 */
namespace com.pelvevel.biz.search
{
    public class ProviderType
    {

        public const int CS = 1;
        public const int AD = 2;
        public const int LN = 3;
        public const int RCS = 4;
        public const int ORG = 5; //organization
        public const int JUMPCLOUD = 6;
        public const int RADIUS = 7;
        public const int OPENDIRECTORY = 8;
        public const int ORACLE = 9;
        public const int OPEN_LDAP = 10;
        public const int IDP_WRAPPER = 11;
        public const int DUMMY_DOMAIN = 12;
        public const int AZURE_AD = 13;
        public const int DynamicLDAP = 14;
        /// <summary>
        /// These aliases reuse earlier codes: LDAP and DominoMailbox both equal 3 and
        /// ExchangeMailbox equals 2, so comparisons cannot tell them apart.
        /// </summary>
        public const int LDAP = LN;
        public const int DominoMailbox = LN;
        public const int ExchangeMailbox = AD;


    }
}
