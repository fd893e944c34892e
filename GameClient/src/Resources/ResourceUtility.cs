using Common.Debug;

namespace GameClient.Resources
{
	/// <summary>
	/// What a resource is for; its lower-case name is the folder under content/.
	/// </summary>
	public enum ResourceType
	{
		General,
		Weapon,
		WeaponLight,
		WeaponMod,
		Hands,
		HandsItem,
		Skin,
		Clothes,
		Camera,
		Chest,
		BoxPreview,
		ItemIcon,
		MapMiniature,
		ShopProducts
	}

	/// <summary>
	/// The kind of asset; its lower-case name is the folder under the type's folder.
	/// </summary>
	public enum ResourceFormat
	{
		Model,
		Animation,
		AnimationClip,
		Skeleton,
		Description,
		Material,
		ParticlesEffect,
		Sound,
		Sprite
	}

	/// <summary>
	/// Paths of content: content/type/format/name in the client's resources, the same below the content url.
	/// </summary>
	public static class ResourceUtility
	{
		public static string ResourceTypeToString(ResourceType type)
		{
			return type.ToString().ToLowerInvariant();
		}

		public static string ResourceFormatToString(ResourceFormat format)
		{
			return format.ToString().ToLowerInvariant();
		}

		public static string GetPathForResource(string name, ResourceType type, ResourceFormat format)
		{
			return "content/" + ResourceTypeToString(type) + "/" + ResourceFormatToString(format) + "/" + name;
		}

		public static string GetAbsolutePathForResource(string url, string name, ResourceType type, ResourceFormat format)
		{
			return url + ResourceTypeToString(type) + "/" + ResourceFormatToString(format) + "/" + name;
		}
	}

	/// <summary>
	/// Log tags of the resource loading code.
	/// </summary>
	public static class Tags
	{
		public const LogTag Resources = LogTag.Resources;
		public const LogTag ResourceLoader = LogTag.Resources | LogTag.RESOURCE;
		public const LogTag ResourceLoaderVerbose = LogTag.Resources | LogTag.RESOURCE | LogTag.Note;
		public const LogTag MultiplayerFPS = LogTag.GAME;
	}
}
