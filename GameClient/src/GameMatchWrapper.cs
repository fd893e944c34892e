/*
 * Unity component that owns one GameMatch for the lifetime of its GameObject and forwards Start
 * and each frame's Update to it. Awake builds the match on the shared Net.instance that
 * Singleton.Initialize publishes, and adds an InputController when none is registered. OnDestroy
 * kills the match, clears the static InputController instance so the next match adds a fresh one,
 * and removes the GUI canvas.
 */
using UnityEngine;
using static Common.Utility;
using Common.Game;
using Common.Game.Physics;
using Common.Debug;
using GameClient.Audio;

namespace GameClient {
    public class GameMatchWrapper : MonoBehaviour {
        /// <summary>
        /// Russian help text that lists the Shift-key debug toggles (developer mode, graphs, bullet
        /// spread, fake lag, jitter and packet loss) and the meaning of each network statistics
        /// label.
        /// </summary>
        private const string helpString = @"
===========================================
            Помощь для новичков:
===========================================
 Shift+1 -- включает режим разработчика
 Shift+2 -- показывает график, где ticks - количество тиков за кадр, lead - значение leadTime (время предсказания в тиках)
 Shift+3 -- показывает разброс пуль
 
 Shift+U,I -- подкрутить fakeLag [0, 150] (в одну сторону, к пингу прибавляется два раза - на вход и на выход)
 Shift+J,K -- подкрутить fakeJitter [не больше 20% от fakeLag] (разброс, дополнительный случайный лаг)
 Shift+N,M -- подкрутить fakePacketLoss [0, 10] (процент потерянных пакетов)
-------------------------------------------
 Lost commands - количество пропущенных сервером команд - из-за потерь пакетов, ведёт к misprediction
 Idled ticks - сколько тиков мы сидели без апдейта логики (бывает, если ушли слишком далеко от сервера)
 Extrapolated ticks - сколько тиков было проэкстраполировано (не хватило данных сервера, не должно быть заметно)

 lerp/lead time - время в тиках для interpolation time / prediction time
 applyLag - насколько мы отходим от последнего полученного значения, минимум и максимум
 server future commands - сколько у сервера лишних команд, минимум и максимум
 calculated lead - на сколько тиков визуально отстает мир вокруг нас
 
 MISPREDICTION - прокрутка локального стейта, при несовпадении с сервером, вызывает визуальный лаг
 PROKRUCHENO - выявлена прокрутка - визуально лагает, бывает на респавне и после лага
 COMMAND LOSS - количество потерянных команд - ведёт к misprediction
 APPLY TIMEOUT - прокрутка при слишком большом лаге от сервера - вызывает визуальный лаг

 PODKRUTKA - подкрутка ожидаемого времени сервера, само по себе ни на что не влияет, 
                         служебная инфа, вас она не должна волновать, проходите мимо, тут не на что смотреть
        ";
        private Settings curSettings;
        public GameMatch gameMatch { get; private set; }

        void Awake() {
            ClientMonitor.logger.Log(LogTag.System, "creating GameMatch object");

            gameMatch = new GameMatch(Net.instance);

            // A new controller is added only when none is registered, which keeps one
            // InputController per match.
            if(InputController.instance == null) {
				gameObject.AddComponent<InputController>();
            }

			curSettings = new Settings() {
				shadowDistance = 40.0f
			};

            GameClient.Audio.AudioManager.LockAudioListener(false);
        }

        public void Start() {
            gameMatch.Start();
        }

        public void Update() {
            gameMatch.Update();
        }

        void OnDestroy() {
            // Cleared so that the next wrapper's Awake sees null and adds its own controller.
            InputController.instance = null;
            ClientMonitor.logger.Log(LogTag.System, "destroing GameMatch");
            gameMatch.Kill();
            // Dropping the reference keeps the killed match from being reached through gameMatch.
            gameMatch = null;

            Transform guiCanvas = GameClient.Managers.GuiManager.GuiCanvas;
            // Uses Unity's null check, so the step is skipped when the canvas is missing or
            // already destroyed.
            if(guiCanvas) {
                Destroy(guiCanvas.gameObject);
            }
        }

        struct Settings {
            public float shadowDistance;
        }
    }
}
