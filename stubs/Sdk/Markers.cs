// Stand-in for the PureMVC and StrangeIoC namespaces the game only `using`s: one empty marker interface each.
namespace PureMVC.Interfaces
{
    public interface INotification
    {
    }
}

namespace strange.extensions.dispatcher.eventdispatcher.api
{
    public interface IEventDispatcher
    {
    }
}
