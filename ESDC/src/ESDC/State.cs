namespace ESDC
{
    public class State
    {
        // Define the possible states
        public enum ProcessState
        {
            /// <summary>
            /// Numbering starts at 1, so default(ProcessState) is 0 and matches no named state.
            /// </summary>
            PowerOn = 1,
            CardRequest,
            PinRequest,
            Unlocked,
            PowerOff
        }

        // Define a variable to store the current state
        private ProcessState currentState;

        // Constructor
        public State()
        {
            // Set the initial state
            currentState = ProcessState.PowerOn;
        }

        // Define methods to set and get the current state
        public void SetState(ProcessState newState)
        {
            // Any transition is accepted; no order between states is enforced.
            currentState = newState;
        }

        public ProcessState GetCurrentState()
        {
            return currentState;
        }
    }
}
