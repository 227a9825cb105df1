/*
 * Typed wrappers for Diffie-Hellman, DSA and elliptic-curve keys, built inside the assembly by
 * CryptokiObject's key factories once they have read the key type. Each property looks up one
 * attribute in the inherited Attributes set by its type and casts the stored value. The variants
 * differ: DH private keys add ValueBits, DSA keys add SubPrime, and EC public keys expose ECPoint
 * in place of KeyValue.
 */
using System.Security.Cryptography.X509Certificates;

namespace Belvafen.NCryptoki
{
/// <summary>
/// Besides Prime, Base and KeyValue, this wrapper also reads the value-bits attribute through
/// ValueBits.
/// </summary>
public class DHPrivateKey:PrivateKey
    {
    internal DHPrivateKey(int hSession, int hObject, INCryptokiMngd cryptokimngd)
        : base(hSession, hObject, cryptokimngd)
        {
        }

    public byte[] Prime
        {
        get
            {
            // The direct cast passes a null value through as null and throws InvalidCastException
            // for a value of any other type.
            return((byte[])this.Attributes[CkaAttributeTypes.CKA_PRIME].AttributeValue);
            }
        }
    public byte[] Base
        {
        get
            {
            return((byte[])this.Attributes[CkaAttributeTypes.CKA_BASE].AttributeValue);
            }
        }
     public byte[] KeyValue
        {
        get
            {
            return((byte[])this.Attributes[CkaAttributeTypes.CKA_VALUE].AttributeValue);
            }
        }
    public int ValueBits
        {
        get
            {
            // Unlike the byte[] getters, this unboxes to int, so the attribute must hold a boxed
            // int.
            return((int)this.Attributes[CkaAttributeTypes.CKA_VALUE_BITS].AttributeValue);
            }
        }
    }

public class DHPublicKey:PublicKey
    {
    internal DHPublicKey(int hSession, int hObject, INCryptokiMngd cryptokimngd)
        : base(hSession, hObject, cryptokimngd)
        {
        }

    public byte[] Prime
        {
        get
            {
            return((byte[])this.Attributes[CkaAttributeTypes.CKA_PRIME].AttributeValue);
            }
        }
    public byte[] Base
        {
        get
            {
            return((byte[])this.Attributes[CkaAttributeTypes.CKA_BASE].AttributeValue);
            }
        }
     public byte[] KeyValue
        {
        get
            {
            return((byte[])this.Attributes[CkaAttributeTypes.CKA_VALUE].AttributeValue);
            }
        }
    }

/// <summary>
/// KEAPrivateKey derives from this class, so these four getters also serve KEA private keys.
/// </summary>
public class DSAPrivateKey:PrivateKey
    {
    internal DSAPrivateKey(int hSession, int hObject, INCryptokiMngd cryptokimngd)
        : base(hSession, hObject, cryptokimngd)
        {
        }

    public byte[] Prime
        {
        get
            {
            return((byte[])this.Attributes[CkaAttributeTypes.CKA_PRIME].AttributeValue);
            }
        }
    public byte[] SubPrime
        {
        get
            {
            return((byte[])this.Attributes[CkaAttributeTypes.CKA_SUBPRIME].AttributeValue);
            }
        }
    public byte[] Base
        {
        get
            {
            return((byte[])this.Attributes[CkaAttributeTypes.CKA_BASE].AttributeValue);
            }
        }
    public byte[] KeyValue
        {
        get
            {
            return((byte[])this.Attributes[CkaAttributeTypes.CKA_VALUE].AttributeValue);
            }
        }
    }

/// <summary>
/// KEAPublicKey derives from this class and inherits these getters unchanged.
/// </summary>
public class DSAPublicKey:PublicKey
    {
    internal DSAPublicKey(int hSession, int hObject, INCryptokiMngd cryptokimngd)
        : base(hSession, hObject, cryptokimngd)
        {
        }

    public byte[] Prime
        {
        get
            {
            return((byte[])this.Attributes[CkaAttributeTypes.CKA_PRIME].AttributeValue);
            }
        }
    public byte[] SubPrime
        {
        get
            {
            return((byte[])this.Attributes[CkaAttributeTypes.CKA_SUBPRIME].AttributeValue);
            }
        }
    public byte[] Base
        {
        get
            {
            return((byte[])this.Attributes[CkaAttributeTypes.CKA_BASE].AttributeValue);
            }
        }
    public byte[] KeyValue
        {
        get
            {
            return((byte[])this.Attributes[CkaAttributeTypes.CKA_VALUE].AttributeValue);
            }
        }
    }

public class ECPrivateKey:PrivateKey
    {
    internal ECPrivateKey(int hSession, int hObject, INCryptokiMngd cryptokimngd)
        : base(hSession, hObject, cryptokimngd)
        {
        }

    public byte[] ECParameters
        {
        get
            {
            // The EC parameters come back as the stored raw bytes and are not decoded here.
            return((byte[])this.Attributes[CkaAttributeTypes.CKA_EC_PARAMS].AttributeValue);
            }
        }

    public byte[] KeyValue
        {
        get
            {
            return((byte[])this.Attributes[CkaAttributeTypes.CKA_VALUE].AttributeValue);
            }
        }
    }

public class ECPublicKey:PublicKey
    {
    internal ECPublicKey(int hSession, int hObject, INCryptokiMngd cryptokimngd)
        : base(hSession, hObject, cryptokimngd)
        {
        }
 
    public byte[] ECParameters
        {
        get
            {
            return((byte[])this.Attributes[CkaAttributeTypes.CKA_EC_PARAMS].AttributeValue);
            }
        }
    public byte[] ECPoint
        {
        get
            {
            // The point is returned as stored; this class has no KeyValue property.
            return((byte[])this.Attributes[CkaAttributeTypes.CKA_EC_POINT].AttributeValue);
            }
        } 
    
    }
}
