/*
 * Sequences background music and jingles on one SoundComponent, running each request as a
 * fire-and-forget task. Music requests share a single cancellation source: each new play or stop
 * cancels the one before it, so only the latest request completes its fade and state change. Fades
 * are started with ChangeVolume on the current controller and awaited frame by frame. A jingle
 * plays on its own controller and ducks the music through BgmVolume while it runs, then restores
 * it when it completes.
 */
using System.Threading;
using System.Threading.Tasks;
using GeServerAgent.Utility;
using UniRx;
using UnityEngine;

namespace Gemini.Resource.Sound
{
    public class BgmController
    {
        private SoundComponent component;
        private AudioClip currentBgmClip;
        private ISoundController bgm;
        private ISoundController jingle;

        /// <summary>
        /// Setting this also pushes the value to the live music controller, which is how jingle
        /// ducking reaches the track that is playing.
        /// </summary>
        private float BgmVolume
        {
            get { return bgmVolume; }
            set
            {
                bgmVolume = value;
                if (IsPlaying)
                {
                    bgm.Volume = value;
                }
            }
        }
        private float bgmVolume = 1f;

        public BgmController(SoundComponent component)
        {
            this.component = component;
        }

        /// <summary>
        /// Reading this property has a side effect: it cancels and disposes the previous source, so
        /// a request still fading or loading sees cancellation and returns early. Each request
        /// reads it exactly once.
        /// </summary>
        private CancellationToken NextToken
        {
            get
            {
                tokenSource?.Cancel();
                tokenSource?.Dispose();
                tokenSource = new CancellationTokenSource();
                return tokenSource.Token;
            }
        }
        private CancellationTokenSource tokenSource;

        /// <summary>
        /// Reports null once the track has stopped or finished, even though currentBgmClip may
        /// still hold the clip.
        /// </summary>
        public AudioClip CurrentBgm
        {
            get
            {
                if (!IsPlaying) return null;
                return currentBgmClip;
            }
        }
        public bool IsPlaying => bgm != null && bgm.IsPlaying;
        public bool IsPlayingJingle => jingle != null && jingle.IsPlaying;

        public void PlayBgm(AudioClip clip, float fadeInTime, float fadeOutTime, bool loop, bool force)
        {
            TaskUtil.RunAndForget(async () =>
            {
                await PlayAsync(clip, fadeInTime, fadeOutTime, loop, force, NextToken);
            });
        }

        public void PlayBgm(ISoundResourceLoader loader, float fadeInTime, float fadeOutTime, bool loop, bool force)
        {
            TaskUtil.RunAndForget(async () =>
            {
                // The token is taken before loading, so a newer request issued while this clip
                // loads cancels it, and the loaded clip is never played.
                var token = NextToken;
                var clip = await component.LoadAsync(loader);
                if (!token.IsCancellationRequested)
                {
                    await PlayAsync(clip, fadeInTime, fadeOutTime, loop, force, token);
                }
            });
        }

        public void StopBgm(float fadeOutTime)
        {
            TaskUtil.RunAndForget(async () =>
            {
                await StopAsync(fadeOutTime, NextToken);
            });
        }

        public void PlayJingle(AudioClip clip, float volume = 1f)
        {
            TaskUtil.RunAndForget(async () =>
            {
                await PlayJingleAsync(clip, volume);
            });
        }

        public void PlayJingle(ISoundResourceLoader loader, float volume = 1f)
        {
            TaskUtil.RunAndForget(async () =>
            {
                var clip = await component.LoadAsync(loader);
                await PlayJingleAsync(clip, volume);
            });
        }

        public void StopJingle()
        {
            if (IsPlayingJingle)
            {
                jingle.Stop();
            }
        }

        /// <summary>
        /// The callback's second argument is fade progress. Waiting ends when progress reaches 1,
        /// when the music stops playing, or when the token is cancelled.
        /// </summary>
        private async Task ChangeVolumeAsync(ISoundController ctrl, float volume, float time, CancellationToken token)
        {
            bool wait = true;
            ctrl.ChangeVolume(volume, time,
                (v, t) =>
                {
                    wait = t < 1;
                });

            await new WaitWhile(() => IsPlaying & wait && !token.IsCancellationRequested);
        }

        private async Task PlayAsync(AudioClip clip, float fadeInTime, float fadeOutTime, bool loop, bool force, CancellationToken token)
        {
            if (IsPlaying)
            {
                if (!force && currentBgmClip == clip)
                {
                    // A fade-out that this request cut short is turned back toward BgmVolume.
                    await ChangeVolumeAsync(bgm, BgmVolume, fadeInTime, token);
                    return;
                }
                // If a newer request cancels this fade-out, the old track keeps playing at its
                // partial volume and no new track starts.
                await StopAsync(fadeOutTime, token);
                if (token.IsCancellationRequested) return;
            }
            // Each track gets a new controller on a pooled source. The previous controller's
            // source returns to the pool once the component sees that controller completed.
            bgm = component.MakeController(clip);
            bgm.Loop = loop;
            bgm.Volume = BgmVolume;
            bgm.Play();

            currentBgmClip = clip;
            // With a fade, the controller volume is reset to 0 and ramped back to BgmVolume over
            // fadeInTime.
            if (fadeInTime > 0f)
            {
                bgm.Volume = 0f;
                await ChangeVolumeAsync(bgm, BgmVolume, fadeInTime, token);
            }
        }

        /// <summary>
        /// With no fade the track stops at once. Otherwise it fades to 0 first, and currentBgmClip
        /// is cleared only if that fade was not cancelled.
        /// </summary>
        private async Task StopAsync(float fadeOutTime, CancellationToken token)
        {
            if (!IsPlaying) return;

            if (fadeOutTime > 0f)
            {
                await ChangeVolumeAsync(bgm, 0f, fadeOutTime, token);
                if (token.IsCancellationRequested) return;
            }

            bgm?.Stop();
            currentBgmClip = null;
        }

        /// <summary>
        /// Jingle requests do not use the cancellation source; a new jingle simply stops the
        /// previous one.
        /// </summary>
        private async Task PlayJingleAsync(AudioClip clip, float volume)
        {
            if (IsPlayingJingle)
            {
                jingle.Stop();
            }

            jingle = component.MakeController(clip);
            jingle.Volume = volume;

            float bgmFadeOutTime = 0f;
            float bgmFadeInTime = 1.5f;
            float bgmVolumeInJinglePlaying = 0.2f;

            // Runs every frame with playback time and clip length. In the last 1.5 seconds the
            // music rises from 0.2 back toward 1. For example, with length 10 and t 9 the fraction
            // is (10-9)/1.5 ≈ 0.67, and Lerp(1, 0.2, 0.67) gives about 0.47. Earlier in the jingle
            // the music is held at 0.2.
            jingle.OnUpdate += (t, length) =>
            {
                if (t > length - bgmFadeInTime)
                {
                    BgmVolume = Mathf.Lerp(1f, bgmVolumeInJinglePlaying, (length - t) / bgmFadeInTime);
                }
                else if (t < bgmFadeOutTime)
                {
                    BgmVolume = Mathf.Lerp(1f, bgmVolumeInJinglePlaying, (bgmFadeOutTime - t) / bgmFadeOutTime);
                }
                else
                {
                    BgmVolume = bgmVolumeInJinglePlaying;
                }
            };
            // Completion, whether natural or through Stop, puts the music back at full controller
            // volume. Abort does not raise this event.
            jingle.OnCompleted += () =>
            {
                BgmVolume = 1f;
            };

            jingle.Play();
        }
    }
}
