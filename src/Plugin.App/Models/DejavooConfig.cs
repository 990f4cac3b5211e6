namespace Plugin.App.Models
{
    public class DejavooConfig
    {
        /// <summary>
        /// Проценты чаевых.
        /// </summary>
        public int[] TipValues { get; set; }
    }
}
