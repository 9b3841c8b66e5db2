namespace FenraTro
{
    public enum TaskBarLocation
    {
        Top,
        Bottom,
        Left,
        Right
    }
}
