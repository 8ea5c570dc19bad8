/*
 * The frame-rate caps as positions in GraphicMenu's frame-rate popup list: 30 first, then 60.
 */
public enum eFRAMERATE
{
	ENABLED30 = 0,
	ENABLED60 = 1
};
