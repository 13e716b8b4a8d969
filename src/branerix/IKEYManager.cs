using System.Collections.Generic;

namespace branerix
{
    /// <summary>
    /// Keys are indexed by key ID string; addKey reports whether the key was accepted.
    /// </summary>
    public interface IKEYManager
    {
        bool addKey(IKEY key);

        void removeKey(IKEY key);

        IKEY getKeyFromID(string keyID);

        void removeKeyFromID(string keyID);

        /// <summary>
        /// Loads and saves the key set in persistent storage.
        /// </summary>
        void loadKeyFromFile();

        void updateKeyToFile();

        List<IKEY> getCloudKeyList();

        void clear();
    }
}
