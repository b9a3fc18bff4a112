namespace MelnoTec.SME.GUI
{
    /// <summary>
    /// One icon of an icon font: its character code and its name.
    /// </summary>
    internal class IconInfo
    {
        public IconInfo(int code, string name)
        {
            Code = code;
            Name = name;
        }

        public int Code { get; }

        public string Name { get; }
    }
}
