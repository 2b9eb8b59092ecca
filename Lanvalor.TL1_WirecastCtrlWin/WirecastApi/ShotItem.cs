namespace Lanvalor.TL1_WirecastApi
{
    /// <summary>
    /// One Wirecast shot as a channel holds it; saved with the shot settings as JSON.
    /// </summary>
    public class ShotItem
    {
        public int id { get; set; }
        public string Name { get; set; }
        public bool Selected { get; set; }
    }
}
