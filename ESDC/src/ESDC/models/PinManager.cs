/*
 * Holds one PIN string in memory for the whole process through a lazily created singleton, and the
 * value is null until something sets it.
 */
namespace ESDC.models
{

    public class PinManager
    {
        private static PinManager instance;
        private string storedPin;

        public static PinManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PinManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// A private constructor means instances come only through Instance.
        /// </summary>
        private PinManager() { }

        public string StoredPin
        {
            get { return storedPin; }
            set { storedPin = value; }
        }
    }


}
