// Replacement for UniRx's BooleanNotifier: a switch whose subscribers hear of each change of its value.
namespace UniRx
{
    public class BooleanNotifier : ReactiveProperty<bool>
    {
        public BooleanNotifier(bool initialValue = false) : base(initialValue)
        {
        }
    }
}
