/*
 * Wraps a token object handle within a session and picks a typed wrapper for it. Create asks the
 * managed interface for the object's class attribute. For certificates and for private or public
 * keys, it then asks for the certificate or key type and builds the matching subclass. Each
 * wrapper's constructor loads an AttributeSet for the handle and caches the class from it. Size
 * and Copy call the interface again on each use with the stored session and object handles, and
 * ClassName maps the cached class back to a constant name through reflection.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace Belvafen.NCryptoki
{
public class CryptokiObject
    {
    public const int CKO_DATA = 0;
    public const int CKO_CERTIFICATE = 1;
    public const int CKO_PUBLIC_KEY =2;
    public const int CKO_PRIVATE_KEY =3;
    public const int CKO_SECRET_KEY =4;
    public const int CKO_HW_FEATURE =5;
    public const int CKO_DOMAIN_PARAMETERS =6;
    public const int CKO_MECHANISM =7;
    /// <summary>
    /// 0x80000000 lies outside the int range, so unchecked reinterprets the bits and this constant
    /// equals int.MinValue.
    /// </summary>
    public const int CKO_VENDOR_DEFINED = unchecked((int)0x80000000);

    /// <summary>
    /// Every native call goes through this interface, and Copy passes it on to the wrapper it
    /// returns.
    /// </summary>
    INCryptokiMngd _cryptokimngd;
    /// <summary>
    /// Cached once at construction; Class and ClassName read it and never refresh it.
    /// </summary>
    internal int _class;
    AttributeSet _attributes;


    /// <summary>
    /// Throws CryptokiException with the return code when the class cannot be read. CKO_MECHANISM,
    /// vendor-defined and unknown classes get a plain CryptokiObject instead of a subclass.
    /// </summary>
    internal static CryptokiObject Create(int hSession, int hObject, INCryptokiMngd cryptokimngd)
        {
        ObjectAttribute timp = new ObjectAttribute(CkaAttributeTypes.CKA_CLASS);
        List<ObjectAttribute> att = new List<ObjectAttribute>();
        att.Add(timp);
        // The call is expected to fill in the AttributeValue of timp, which the switch below
        // unboxes as an int.
        long rc = cryptokimngd.C_GetAttributeValue(hSession, hObject, att);
        if (rc != CkrValues.CKR_OK)
            throw new CryptokiException(rc);


        // Example: a value of 3 equals CKO_PRIVATE_KEY and leads to CreatePrivateKey, which reads
        // the key type next.
        switch((int)timp.AttributeValue)
            {
            case (CKO_CERTIFICATE):
                return(CreateCertificate(hSession, hObject, cryptokimngd));
            case (CKO_DATA):     
                return(new Data(hSession, hObject, cryptokimngd));
            case (CKO_PRIVATE_KEY):
                return(CreatePrivateKey(hSession, hObject, cryptokimngd));
            case (CKO_PUBLIC_KEY):
                return(CreatePublicKey(hSession, hObject, cryptokimngd));
            case (CKO_SECRET_KEY):
                return(new SecretKey(hSession, hObject, cryptokimngd));
            case (CKO_DOMAIN_PARAMETERS):
                return(new DomainParameters(hSession, hObject, cryptokimngd));
            case (CKO_HW_FEATURE):
                return(new HardwareFeature(hSession, hObject, cryptokimngd));
            default:
                return(new CryptokiObject(hSession, hObject, cryptokimngd));
            }
        }

    /// <summary>
    /// An unrecognized key type still yields a plain CryptokiObject, whereas CreatePublicKey throws
    /// for one.
    /// </summary>
    internal static CryptokiObject CreatePrivateKey(int hSession, int hObject, INCryptokiMngd cryptokimngd)
        {
        ObjectAttribute timp = new ObjectAttribute(CkaAttributeTypes.CKA_KEY_TYPE);
        List<ObjectAttribute> att = new List<ObjectAttribute>();
        att.Add(timp);
        long rc = cryptokimngd.C_GetAttributeValue(hSession, hObject, att);
        if (rc != CkrValues.CKR_OK)
            throw new CryptokiException(rc);

        switch((int)timp.AttributeValue) 
            {
            case CkkValues.CKK_RSA:
                return(new RSAPrivateKey(hSession, hObject, cryptokimngd));
            case CkkValues.CKK_DSA:
                return(new DSAPrivateKey(hSession, hObject, cryptokimngd));
            case CkkValues.CKK_EC:
                return(new ECPrivateKey(hSession, hObject, cryptokimngd));
            case CkkValues.CKK_DH:
                return(new DHPrivateKey(hSession, hObject, cryptokimngd));
            case CkkValues.CKK_KEA:
                 return(new KEAPrivateKey(hSession, hObject, cryptokimngd));
            case CkkValues.CKK_X9_42_DH:
                return(new X942DHPrivateKey(hSession, hObject, cryptokimngd));
            default:
                return(new CryptokiObject(hSession, hObject, cryptokimngd));
            }
        }

    internal static CryptokiObject CreatePublicKey(int hSession, int hObject, INCryptokiMngd cryptokimngd)
        {
        ObjectAttribute timp = new ObjectAttribute(CkaAttributeTypes.CKA_KEY_TYPE);
        List<ObjectAttribute> att = new List<ObjectAttribute>();
        att.Add(timp);
        long rc = cryptokimngd.C_GetAttributeValue(hSession, hObject, att);
        if (rc != CkrValues.CKR_OK)
            throw new CryptokiException(rc);

        switch((int)timp.AttributeValue) 
            {
            case CkkValues.CKK_RSA:
                return(new RSAPublicKey(hSession, hObject, cryptokimngd));
            case CkkValues.CKK_DSA:
                return(new DSAPublicKey(hSession, hObject, cryptokimngd));
            case CkkValues.CKK_EC:
                return(new ECPublicKey(hSession, hObject, cryptokimngd));
            case CkkValues.CKK_DH:
                return(new DHPublicKey(hSession, hObject, cryptokimngd));
            case CkkValues.CKK_KEA:
                 return(new KEAPublicKey(hSession, hObject, cryptokimngd));
            case CkkValues.CKK_X9_42_DH:
                return(new X942DHPublicKey(hSession, hObject, cryptokimngd));
            default:
                // An unknown public key type raises an exception instead of falling back to a
                // generic wrapper.
                throw new CryptokiException(-3);
            }
        }

    /// <summary>
    /// Only the two X.509 certificate types are wrapped; any other certificate type throws
    /// CryptokiException.
    /// </summary>
    internal static CryptokiObject CreateCertificate(int hSession, int hObject, INCryptokiMngd cryptokimngd)
            {
            ObjectAttribute timp = new ObjectAttribute(CkaAttributeTypes.CKA_CERTIFICATE_TYPE);
            List<ObjectAttribute> att = new List<ObjectAttribute>();
            att.Add(timp);
            long rc = cryptokimngd.C_GetAttributeValue(hSession, hObject, att);
            if (rc != CkrValues.CKR_OK)
                throw new CryptokiException(rc);

                switch((int)timp.AttributeValue) 
                    {
                        case CkcValues.CKC_X_509:
                            return(new X509Certificate(hSession, hObject, cryptokimngd));
                        case CkcValues.CKC_X_509_ATTR_CERT:
                            return(new X509AttributeCertificate(hSession, hObject, cryptokimngd));
                        default:
                            throw new CryptokiException(-3);
                    }
        }

    int _hSession = -1;
    int _hObject = -1; 

    internal CryptokiObject(int hSession, int hObject, INCryptokiMngd cryptokimngd)
        {
        this._cryptokimngd = cryptokimngd;
        this._hSession = hSession;
        this._hObject = hObject;
        // The attribute set must be built first because the class is taken from its entry at index
        // 0. Unboxing that value to int throws if it is not a boxed int.
        this._attributes = new AttributeSet(hSession, hObject, cryptokimngd);
        this._class = (int)_attributes[0].AttributeValue;
        }

    public int Handle
        {
        get
            {
            return(this._hObject);
            }
        }

    /// <summary>
    /// Asks the token through C_GetObjectSize on every read, so nothing is cached, and a non-OK
    /// return code throws CryptokiException.
    /// </summary>
    public int Size
        {
        get
            {
            int size;
            long rc;
            rc = this._cryptokimngd.C_GetObjectSize(this._hSession, this._hObject, out size);
            if ( rc != CkrValues.CKR_OK ) 
                throw new CryptokiException(rc);
            return(size);
            }
        }
    public int Class
        {
        get
            {
            return(this._class);
            }
        }
 
    public virtual AttributeSet Attributes
        {
        get
            {
            return(this._attributes);
            }
         }
    
 
    /// <summary>
    /// The copy stays in the same session. The returned wrapper is a plain CryptokiObject even when
    /// this object is a key or certificate subclass, so none of the typed getters are available on
    /// it.
    /// </summary>
    public CryptokiObject Copy(CryptokiCollection attList)
        {
        int retHobj;
        long rc;
        rc = this._cryptokimngd.C_CopyObject(this._hSession, this._hObject, attList, out retHobj);
        if ( rc != CkrValues.CKR_OK ) 
        throw new CryptokiException(rc);
        return(new CryptokiObject(this._hSession, retHobj, this._cryptokimngd));
        }

    public string ClassName
        {
        get
            {
            // Each public static member is read as a static field, and the first whose int value
            // equals the cached class supplies the name.
            Type type = typeof(CryptokiObject);
            // Iterate over all members.
            foreach (MemberInfo member in type.GetMembers(BindingFlags.Static|BindingFlags.Public))
                {
                    string name = member.Name.Replace("get_",""); 
                    int val = (int)type.InvokeMember(name, 
                        BindingFlags.Static|BindingFlags.Public|BindingFlags.GetField,
                        null, null, null);
                    if (this._class == val)
                        {
                        // Drops the first four characters. Example: a class of 3 matches
                        // CKO_PRIVATE_KEY and yields "PRIVATE_KEY", and int.MinValue matches
                        // CKO_VENDOR_DEFINED and yields "VENDOR_DEFINED".
                        return(name.Substring(4));
                        }
                }
            // Reached when no constant matches. Example: a class of 0x80000001 gives
            // "VENDOR-DEFINED(0x80000001)", since {0:X} prints the int's bits in hex.
            return("VENDOR-DEFINED(0x"+string.Format("{0:X}", _class)+")");
            }
        }
    }
}
