// Small replacement of the optional companion hammer plug-in "Ellavex.Worldcraft", as far as this plug-in
// reads it: its assembly carries the "Worldcraft.Catalogue" resource (tab-separated id, child and source
// columns naming the hammer's pieces and the models they use). Its "ZFWC_" prefabs are built by the host.
using BepInEx;

namespace Worldcraft
{
    [BepInPlugin("Ellavex.Worldcraft", "Worldcraft", "1.0.0")]
    public class Hammer : BaseUnityPlugin { }
}
