// Stand-in for the Unity engine: the Animator. Nothing moves; it keeps the state last played.
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public string currentState { get; private set; }

        public void Play(string stateName)
        {
            currentState = stateName;
        }
    }
}
