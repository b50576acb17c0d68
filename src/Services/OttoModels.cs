/*
 * Two property-only classes with no behavior; every string stays null until a caller assigns it.
 */
namespace MelveVo.Plugin.Marketplace.Otto.Services
{
    public class OttoCategoryInfo
    {
        public string Category { get; set; }
        public string Group { get; set; }
    }
    public class OttoBrandInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
