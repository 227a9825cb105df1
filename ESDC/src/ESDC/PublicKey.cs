/*
 * Holds one shared public key as a byte array. The manager instance is created on first access and
 * owns a model object made in its constructor. Every getter and setter forwards to that model, so
 * the key stays null until something sets it.
 */
namespace ESDC
{
    public class PublicKeyManager
    {
        private static PublicKeyManager instance;
        private PublicKeyModel publicKeyModel;

        public static PublicKeyManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PublicKeyManager();
                }
                return instance;
            }
        }

        public byte[] PublicKey
        {
            get => publicKeyModel.PublicKey;
            set => publicKeyModel.PublicKey = value;
        }

        private PublicKeyManager()
        {
            publicKeyModel = new PublicKeyModel();
        }

        public void SetPublicKey(byte[] key)
        {
            PublicKey = key;
        }

        public byte[] GetPublicKey()
        {
            return PublicKey;
        }
    }

    public class PublicKeyModel
    {
        public byte[] PublicKey { get; set; }
    }
}
