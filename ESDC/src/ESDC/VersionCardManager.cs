/*
 * Holds one shared integer for the card version. The instance is built on first access, the value
 * starts at 0, and any caller can read or overwrite it through the property.
 */
namespace ESDC
{
    public class VersionCardManager
    {
        private static VersionCardManager instance;
        private int versionCard = 0;

        public static VersionCardManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new VersionCardManager();
                }
                return instance;
            }
        }

        public int VersionCard
        {
            get => versionCard;
            set => versionCard = value;
        }

        private VersionCardManager()
        {
        }
    }
}
