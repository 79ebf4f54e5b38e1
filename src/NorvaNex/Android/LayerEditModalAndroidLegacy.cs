/*
 * Android form of LayerEditModal; it adds nothing beyond an empty constructor.
 */
namespace NorvaNex.Android
{
    public class LayerEditModalAndroidLegacy : LayerEditModal
    {
        public LayerEditModalAndroidLegacy()
        {
        }
    }
}
