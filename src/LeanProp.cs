/// <summary>
/// Global-namespace enum of ten property names, from position through color, numbered from zero.
/// </summary>
public enum LeanProp{
	position, localPosition, x, y, z, localX, localY, localZ, scale, color
}
