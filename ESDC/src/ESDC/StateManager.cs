using PCSC;
using PCSC.Iso7816;

namespace ESDC
{
    // The one State of the service (also in DI), kept up to date with the card reader each time it is read.
    public static class StateManager
    {
        public static State Current { get; } = new State();

        /// <summary>
        /// Reading also updates the state. No card gives CardRequest. A card in PowerOn or
        /// CardRequest gives PinRequest. PowerOff returns without probing, and Unlocked stays while
        /// a card answers.
        /// </summary>
        public static State.ProcessState GetCurrentState()
        {
            var state = Current.GetCurrentState();
            if (state == State.ProcessState.PowerOff)
            {
                return state;
            }
            if (!CardAnswers())
            {
                state = State.ProcessState.CardRequest;
            }
            else if (state == State.ProcessState.PowerOn || state == State.ProcessState.CardRequest)
            {
                state = State.ProcessState.PinRequest;
            }
            Current.SetState(state);
            return state;
        }

        public static void SetState(State.ProcessState newState)
        {
            Current.SetState(newState);
        }

        // a card answers when the first reader takes a connection (no APDU: that would deselect the applet)
        private static bool CardAnswers()
        {
            try
            {
                using var context = ContextFactory.Instance.Establish(SCardScope.System);
                // The context has its own using and is released after the reader, so the reader
                // must not release it.
                using var reader = new IsoReader(context, context.GetReaders()[0], SCardShareMode.Shared, SCardProtocol.T1, releaseContextOnDispose: false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
