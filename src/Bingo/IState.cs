namespace Bingo
{
    /// <summary>
    /// Anything a StateMachine can hold on its stack: a plain State or a nested StateMachine.
    /// </summary>
    public interface IState
    {
        bool isActive { get; set; }

        IState parent { get; set; }

        void OnStateEnter();

        void OnStateExit(bool forced);

        void OnStateSuspend();

        void OnStateResume();

        void OnStateUpdate();
    }
}
