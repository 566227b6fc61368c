/*
 * Holds mutable selection state for messages: the chosen inbox or outbox message id, the selected
 * item index, and one navigation object that is created with the state and kept for its whole
 * lifetime.
 */
using selvaRex.Mobile.Abstractions;

namespace selvaRex.Mobile.Lib.Models
{
    public record MessageState
    {
        private Guid? inboxId;
        public Guid? InboxId
        {
            get => inboxId;
            set => inboxId = value;
        }
        private Guid? outboxId;
        public Guid? OutboxId
        {
            get => outboxId;
            set => outboxId = value;
        }
        private int selectedItem;
        public int SelectedItem
        {
            get => selectedItem;
            set => selectedItem = value;
        }
        private readonly PushNavigation navigation;
        public PushNavigation Navigation => navigation;

        public MessageState() => navigation = new ();
    }
}
