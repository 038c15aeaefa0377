/// <summary>
/// Swipe direction, left or right, with implicit values 0 and 1.
/// </summary>
public enum SwipeSide 
{ 
	Left,
	Right
}
