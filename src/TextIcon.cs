/// <summary>
/// Numeric icon codes kept as static ushort fields; mob name icons use small values and interface
/// icons a separate, higher range.
/// </summary>
public static class TextIcon
{
	public static ushort NAME_MOB_VETERAN = 1;
	public static ushort NAME_MOB_ELITE = 2;
	public static ushort INTERFACE_TAILOR = 4097;
	public static ushort INTERFACE_CLOSE = 4098;
	public static ushort INTERFACE_SHOP = 4099;
	public static ushort INTERFACE_SMITH = 4100;
	public static ushort INTERFACE_UPGRADE = 4101;
	public static ushort INTERFACE_CANCEL = 4102;
	public static ushort INTERFACE_RECIPE = 4103;
}
