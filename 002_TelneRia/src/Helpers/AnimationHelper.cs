/*
 * Small UI timing helpers. AppleBounce runs a decaying horizontal shake on a view, and Timer
 * yields a tick at a fixed interval for a given duration, optionally calling a callback on each
 * tick.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Telneria.Helpers
{
    public static class AnimationHelper
    {
        /// <summary>
        /// Eight equal segments of the 500 ms run, about 62.5 ms each, swing TranslationX with
        /// amplitudes 13, 11, 7 and 5 before returning to 0; frames are 16 ms apart.
        /// </summary>
        public static void AppleBounce(View view, IAnimatable owner)
        {
            Animation partOne = new Animation();
            partOne.Add(0, 1.0 / 8, new Animation(v => view.TranslationX = v, 0, -13));
            partOne.Add(1.0 / 8, 2.0 / 8, new Animation(v => view.TranslationX = v, -13, 13));
            partOne.Add(2.0 / 8, 3.0 / 8, new Animation(v => view.TranslationX = v, 13, -11));
            partOne.Add(3.0 / 8, 4.0 / 8, new Animation(v => view.TranslationX = v, -11, 11));
            partOne.Add(4.0 / 8, 5.0 / 8, new Animation(v => view.TranslationX = v, 11, -7));
            partOne.Add(5.0 / 8, 6.0 / 8, new Animation(v => view.TranslationX = v, -7, 7));
            partOne.Add(6.0 / 8, 7.0 / 8, new Animation(v => view.TranslationX = v, 7, -5));
            partOne.Add(7.0 / 8, 8.0 / 8, new Animation(v => view.TranslationX = v, -5, 0));

            // Begin an animation by calling this method.
            partOne.Commit(owner, "AppleShakeChildAnimations", 16, 500, Easing.Linear);
        }

        /// <summary>
        /// Counts up from 0 in steps of updateFrequency while below millisecond: with 350 and 100
        /// it yields 0, 100, 200 and 300, four ticks after about 400 ms in total, since every tick
        /// waits first.
        /// </summary>
        public static async IAsyncEnumerable<int> Timer(
            int millisecond,
            int updateFrequency = 100,
            Callback callback = null)
        {
            for (int i = 0; i < millisecond; i += updateFrequency)
            {
                await Task.Delay(updateFrequency);

                // The callback runs after each delay and before the value is yielded, so it fires
                // once per tick, never at time zero.
                callback?.Invoke();

                yield return i;
            }
        }
    }
}
