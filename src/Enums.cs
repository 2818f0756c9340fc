namespace DICOMViewLibrary
{
    /// <summary>
    /// The user tools
    /// </summary>
    public enum UserTools
    {
        Contrast,
        Zoom,
        Pan,
        Cine,
        Scroll
    }

    /// <summary>
    /// What the cine loop does after its last frame
    /// </summary>
    public enum LoopMode
    {
        StartOver
    }

    /// <summary>
    /// The cine play direction
    /// </summary>
    public enum CineAction
    {
        Next
    }

    /// <summary>
    /// The place of an annotation inside its image tile
    /// </summary>
    public enum AnnotationPosition
    {
        LeftUp,
        LeftCenter,
        LeftDown,
        CenterUp,
        CenterDown,
        RightUp,
        RightCenter,
        RightDown
    }

    /// <summary>
    /// The ECG background, grid and signal colours
    /// </summary>
    public enum ECGColorSet
    {
        Red_Black,
        Blue_Black,
        Green_Black,
        Gray_Green
    }

    /// <summary>
    /// The ECG gain, in millimeters per millivolt
    /// </summary>
    public enum ECGGainType
    {
        Gain40,
        Gain20,
        Gain10,
        Gain5
    }

    /// <summary>
    /// Applies the viewer's configuration to the image before it is first drawn
    /// </summary>
    public delegate void UpdateImageByConfig();
}
