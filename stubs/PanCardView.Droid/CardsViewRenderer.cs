// Stand-in for PanCardView.Droid (the Android assembly of the CardsView package), which no registry here
// serves and which needs Android: Preserve() only keeps the renderer from the linker there.
namespace PanCardView.Droid
{
    public class CardsViewRenderer
    {
        public static bool Preserved { get; private set; }
        public static void Preserve() => Preserved = true;
    }
}
