// How a ContentLayout places its children: stacked top to bottom, side by side, or in a grid.
public enum ContentLayoutType
{
    Vertical,
    Horizontal,
    Grid
}
