/*
 * Switches the dog picture by selecting the child at the state index.
 */
using EduUtils.Visual;

namespace Games.cap1.cap1game3
{
    public class Dog : ObjectSequence
    {
        public void SetDogState(int state)
        {
            setCurrentChildIndex(state);
        }
    }
}
