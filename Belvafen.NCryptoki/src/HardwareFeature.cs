/*
 * Exposes a hardware-feature object's type and value by reading the inherited attribute set. The
 * CKH_ constants name feature types that FeatureType can be compared against.
 */
using System.Security.Cryptography.X509Certificates;

namespace Belvafen.NCryptoki
{
    public class HardwareFeature : CryptokiObject
    {
        public const int CKH_MONOTONIC_COUNTER = 1;
        public const int CKH_CLOCK = 2;
        public const int CKH_USER_INTERFACE = 3;
        public const int CKH_VENDOR_DEFINED = unchecked((int)0x80000000);

        internal HardwareFeature(int hSession, int hObject, INCryptokiMngd cryptokimngd) : base(hSession, hObject, cryptokimngd)
        {
        }
        public int FeatureType
        {
            get
            {
                // The unboxing cast throws InvalidCastException unless the stored value is a boxed
                // int.
                return ((int)this.Attributes[CkaAttributeTypes.CKA_HW_FEATURE_TYPE].AttributeValue);
            }
         }

        public byte[] FeatureValue
        {
            get
            {
                return ((byte[])this.Attributes[CkaAttributeTypes.CKA_VALUE].AttributeValue);
            }
        }
    }
}
