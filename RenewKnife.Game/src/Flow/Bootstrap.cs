/*
 * Runs the game's startup once in Awake, in a fixed order: it resets the time scale, loads the
 * language before any strings are registered, starts audio and applies saved settings, then builds
 * the workbench scene. Next it makes sure an EventSystem exists, creates the director and UI,
 * enters the main menu and starts the ambience loop. Failures in strings, audio and scene creation
 * are logged and skipped, so startup still continues.
 */
using UnityEngine;
using RenewKnife.Game.Audio;
using RenewKnife.Game.UI;
using RenewKnife.Game.Workbench;

namespace RenewKnife.Game.Flow
{
    /// <summary>
    /// 启动入口。注册所有文案后构建
    /// 工作台场景 → GameDirector → UIRoot，进入主菜单。
    /// 启动时把 Time.timeScale 重置为 1。
    /// </summary>
    public sealed class Bootstrap : MonoBehaviour
    {
        private void Awake()
        {
            Time.timeScale = 1f;                 // 重置可能停住的时间

            GameSettings.LoadLanguage();         // 先读语言，文案注册即按此发布
            RegisterAllStrings();

            try { GameAudio.Init(); }
            catch (System.Exception e) { Debug.LogException(e); }

            GameSettings.LoadAndApplyAudioAndDisplay();  // 持久化的音量/显示

            WorkbenchScene scene = null;
            // If Create throws, scene stays null and director.Init below still receives that null.
            try { scene = WorkbenchScene.Create(); }
            catch (System.Exception e) { Debug.LogException(e); }

            EnsureEventSystem();

            GameDirector director = new GameObject("GameDirector")
                .AddComponent<GameDirector>();
            director.Init(scene);
            UIRoot.Create(director);

            director.Go(GamePhase.MainMenu);

            try { GameAudio.SetLoop("ambience", 0.35f, 1f); }
            catch (System.Exception e) { Debug.LogException(e); }
        }

        /// <summary>
        /// 场景里没有 EventSystem 时补建一个（带 InputSystemUIInputModule），
        /// 保证指针与按钮可用；已有则不动。
        /// </summary>
        private static void EnsureEventSystem()
        {
            var es = UnityEngine.EventSystems.EventSystem.current;
            // An EventSystem that already exists is left as is, so a second one is never added.
            if (es != null)
                return;

            var go = new GameObject("EventSystem");
            go.AddComponent<UnityEngine.EventSystems.EventSystem>();
            // AssignDefaultActions binds the Input System's default UI actions, so pointer and
            // button input work without a custom actions asset.
            go.AddComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>()
                .AssignDefaultActions();
        }

        /// <summary>各区域文案表注册入口（新增模块在此登记）。</summary>
        private static void RegisterAllStrings()
        {
            // Each table has its own try, so one failing registration does not stop the next.
            try { UIStrings.Register(); }           catch (System.Exception e) { Debug.LogException(e); }
            try { WorkbenchStrings.Register(); }    catch (System.Exception e) { Debug.LogException(e); }
        }
    }
}
