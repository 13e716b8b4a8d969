/*
 * Caches one IHsGameObject per URL and recycles released ones. refFromUrl hands out a new object
 * or revives a released one, while unref hides an object under this component's transform and
 * parks it as unused. At most five unused objects are kept; parking one more destroys the oldest
 * first. The list and dictionary of each pair are kept in step and must be changed together.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace branerix
{
    public class GameObjectManager : MonoBehaviour
    {
        private static GameObjectManager InstanceManager = null;
        private const string LogTag = "GameObjectManager   === ";
        private const int m_limit = 5;
        public List<IHsGameObject> m_gameobjectList = new List<IHsGameObject>();
        public Dictionary<string, IHsGameObject> m_gameobjects = new Dictionary<string, IHsGameObject>();
        public List<IHsGameObject> m_unusedGameobjectIndex = new List<IHsGameObject>();
        public Dictionary<string, IHsGameObject> m_unusedGameobjects = new Dictionary<string, IHsGameObject>();

        protected GameObjectManager() { }

        /// <summary>
        /// The component is added to the HiAREngine instance's GameObject on the first call.
        /// </summary>
        public static GameObjectManager Instance()
        {
            if (InstanceManager == null)
            {
                InstanceManager = HiAREngine.instance.gameObject.AddComponent<GameObjectManager>();
            }
            return InstanceManager;
        }

        /// <summary>
        /// Returns null when the URL's object is still in use; a revived one moves to the end of
        /// m_gameobjectList. A new object starts Progress on the engine.
        /// </summary>
        public IHsGameObject refFromUrl(string url)
        {
            if (m_gameobjects.ContainsKey(url))
            {
                if (m_unusedGameobjects.ContainsKey(url))
                {
                    IHsGameObject hsGameObject = m_gameobjects[url];
                    m_gameobjectList.Remove(hsGameObject);
                    m_gameobjectList.Add(hsGameObject);
                    m_unusedGameobjectIndex.Remove(hsGameObject);
                    m_unusedGameobjects.Remove(hsGameObject.Url);
                    return m_gameobjects[url];
                }
                else
                {
                    LogUtil.Log("This object is already reded some where");
                    return null;
                }
            }
            else
            {
                HsGameObject gameObj = new HsGameObject(url);
                gameObj.Progress(HiAREngine.instance);
                m_gameobjects.Add(url, gameObj);
                m_gameobjectList.Add(gameObj);
                return gameObj;
            }
        }

        /// <summary>
        /// Drops the status callback first; an object already unused is left as it is. With unused
        /// A to E held, unref of F destroys A and then parks F.
        /// </summary>
        public void unref(IHsGameObject hsGameObject)
        {
            hsGameObject.OnStatusChange = null;
            if (hasUnused(hsGameObject.Url))
            {
                return;
            }
            if (m_unusedGameobjectIndex.Count() >= GameObjectManager.m_limit)
            {
                IHsGameObject go = getFirstUnused();
                destory(go);
            }
            hsGameObject.Hide(transform);
            addUnused(hsGameObject);
        }

        private bool hasUnused(string key)
        {
            return m_unusedGameobjects.ContainsKey(key);
        }

        private IHsGameObject getFirstUnused()
        {
            if (m_unusedGameobjectIndex.Count > 0)
            {
                return m_unusedGameobjectIndex[0];
            }
            return null;
        }

        private void addUnused(IHsGameObject hsGameObject)
        {
            m_unusedGameobjectIndex.Add(hsGameObject);
            m_unusedGameobjects.Add(hsGameObject.Url, hsGameObject);
        }


        /// <summary>
        /// Checks by URL; an unused object still counts as contained.
        /// </summary>
        public bool contains(string keyID)
        {
            return m_gameobjects.ContainsKey(keyID);
        }

        public int size()
        {
            return m_gameobjectList.Count();
        }

        public int limit()
        {
            return GameObjectManager.m_limit;
        }


        /// <summary>
        /// Removes the object from all four collections before destroying it, so a later refFromUrl
        /// for its URL builds a fresh one.
        /// </summary>
        private void destory(IHsGameObject hsGameObject)
        {
            m_unusedGameobjectIndex.Remove(hsGameObject);
            m_unusedGameobjects.Remove(hsGameObject.Url);
            m_gameobjectList.Remove(hsGameObject);
            m_gameobjects.Remove(hsGameObject.Url);
            hsGameObject.Destroy();
        }
    }

}
