/*
 * Holds the fields of one cloud recognition result behind plain get/set properties. No property
 * validates or converts, so null strings and zero sizes pass through unchanged.
 */
using UnityEngine;
/// <summary>
/// 云识别 IO描述类
/// </summary>
public class RecoResult {
	private string keyId;
	private string imgName;
	private string keyGroup;
	private bool isCloudReco;
	private bool isDynamicLoad;
	/// <summary>
	/// The only field without an explicit modifier; it is private by default and is exposed through
	/// the lowercase property keyType.
	/// </summary>
	branerix.KeyType type;
	private int width;
	private int height;
	private string assetBundleUrl;
	public string KeyId{set{keyId = value;}get{return keyId;}}
	public string KeyGroup{set{keyGroup = value;}get{return keyGroup;}}
	public bool IsCloudReco{set{isCloudReco = value;}get{return isCloudReco;}}
	public bool IsDynamicLoad{set{isDynamicLoad = value;}get{return isDynamicLoad;}}
	public branerix.KeyType keyType{set{type = value;}get{return type;}}
	public string AssetBundleUrl{set{assetBundleUrl = value;}get{return assetBundleUrl;}}
	public int Width{set{width = value;}get{return width;}}
	public int Height{set{height = value;}get{return height;}}
	public string ImgName{set{imgName = value;}get{return imgName;}}
}
