/*
 * Target whose recognition key is an FMKey built from markerId on first access.
 */
using UnityEngine;

namespace branerix
{
    public class FMTarget : Target
    {
        /// <summary>
        /// An unset marker relies on FMKey refusing to load it.
        /// </summary>
        private const int DefaultMarkerId = FMKey.DefaultMarkerId;

        override public IKEY Recokey
        {
            get
            {
                // The first read builds the key from the current markerId, loads it from the local
                // path, registers it with KeyManager and marks it as having a target; later
                // markerId changes do not affect it.
                if (m_key == null)
                {
                    m_key = new FMKey(string.Format("{0}",markerId), false, "");
                    m_key.load(KeyPathType.LOCAL);
                    KeyManager.Instance().addKey(m_key);
                    m_key.HasTarget = true;
                }
                return m_key;
            }
            set
            {
                m_key = value;
                m_key.HasTarget = true;
            }
        }

        public int markerId = DefaultMarkerId;

        
        public FMTarget() : base()
        {
        }
    }
}
