/*
 * IAnimation gives play, pause, resume, kill and playing-state checks. IUIAnimManager adds or
 * removes UIAnimation entries; each is added with a second animation and a float offset.
 */
namespace Galnovia.AnimEngine
{
    public interface IAnimation
    {
        void Play();
        void Kill();
        void Pause();
        void Resume();
        bool IsPlaying();
    }

    public interface IUIAnimManager : IAnimation
    {
        void AddAnimation(UIAnimation anim, UIAnimation playAfter, float offset);
        void RemoveAnimation(UIAnimation anim);
    }
}
