/*
 * Key of type FM whose ID is a marker number; loading it registers a native target named "fm;"
 * plus the ID with HiARPlugin.
 */
using UnityEngine;

namespace branerix
{
    public class FMKey : Key
    {
        public const int DefaultMarkerId = -10000;
        private const string LogTag = "FMKey === ";
        public FMKey(string ID, bool persistentFlag = false, string group = "") : base(ID, KeyType.FM, persistentFlag, group) { }
        public FMKey(CloudTargetData data) : base(data) { }

        /// <summary>
        /// Refuses the unset marker ID -10000 and anything base.load rejects; otherwise returns
        /// true and sets status FREE even when hiarAddTarget returns NO_ID, which is only logged.
        /// </summary>
        public override bool load(KeyPathType pathType)
        {
            if (string.Format("{0}",DefaultMarkerId).Equals(KeyID))
            {
                return false;
            }
            if (!base.load(pathType))
            {
                return false;
            }

            string targetPath = "fm;"+ KeyID;
            if (!string.IsNullOrEmpty(targetPath))
            {
                TargetID = HiARPlugin.hiarAddTarget(targetPath);

                if (TargetID == NO_ID)
                {
					LogUtil.Log(LogTag + "-------------------------load target on Error : "+targetPath);
                }
                else
                {
				   LogUtil.Log(LogTag + "----TargetID: " + TargetID + "------------------load target complete: " + targetPath);
                }
            }
            else
            {
				LogUtil.Log(LogTag + "no file : " + KeyID);
            }
            status = KeyStatus.FREE;
            return true;
        }

        /// <summary>
        /// Only marks the key unloaded; the native target added in load is not removed here.
        /// </summary>
        public override void unload()
        {
            status = KeyStatus.UNLOAD;
        }
    }
}
