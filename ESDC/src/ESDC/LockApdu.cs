/*
 * Keeps one process-wide flag saying whether APDU traffic is locked. The single instance is built
 * on first access, the flag starts false, and the property and both Mark methods write the same
 * field.
 */
namespace ESDC
{
    public class LockApdu
    {
        private static LockApdu instance;
        private bool lockApdu;

        public static LockApdu Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LockApdu();
                }
                return instance;
            }
        }

        public bool ApduLocked
        {
            get => lockApdu;
            set => lockApdu = value;
        }


        private LockApdu()
        {
        }

        public void MarkApduLock()
        {
            lockApdu = true;
        }

        public void MarkApduUnlock()
        {
            lockApdu = false;
        }
    }
}
