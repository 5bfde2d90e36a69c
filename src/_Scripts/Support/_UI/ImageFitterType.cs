// Which side of its rect an ImageFitter sets from the other, keeping the sprite's aspect.
public enum ImageFitterType {
	ResizeHeightFromWidth,
	ResizeWidthFromHeight
}
