using System.IO;
using System.Linq;
using System.Threading;
using Android.Runtime;
using Velrenia.Activities;
using Velrenia.Helper;
using Xunit;

namespace Velrenia.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these never run alongside the
    /// portal tests that share it.
    /// </summary>
    [Collection("portal")]
    public class MediaTests
    {
        /// <summary>
        /// Accepts expected ± tolerance. For example, Near(3000, kept, 100) passes for 2900 to
        /// 3100.
        /// </summary>
        static void Near(int expected, int actual, int tolerance) =>
            Assert.InRange(actual, expected - tolerance, expected + tolerance);

        /// <summary>
        /// Single() fails unless the test made exactly one dictation folder.
        /// </summary>
        static string Folder(Phone phone) => Directory.GetDirectories(phone.Dictations).Single();

        /// <summary>The recording timer's "HH MM SS" in the name of the segment's one photo, as the shoot button named it.</summary>
        static string Shot(string folder) => Path.GetFileNameWithoutExtension(Utils.All_Image(folder).Single()).Split('-')[1];

        /// <summary>No more timers tick in the process than before: what the app started, it stopped.</summary>
        static void NoTimerLeftSince(long timers) => Assert.InRange(Timer.ActiveCount, 0, timers);

        // The timers read the clock once a second, so a load on the machine may move a reading by a second: the tests
        // read the photo's time from its name and look at playback once a second has passed since that time.
        [Fact]
        public void Photo_dictation_records_segments_with_a_photo_plays_and_merges_on_stop()
        {
            var phone = new Phone();
            phone.Run("click dictee_photo", "type dialog Durand", "press OK", "wait 1.5", "click recording_shoot_button", "wait 0.5",
                "click recording_play_pause_button", "click recording_play_pause_button", "wait 2.5", "click recording_play_pause_button");
            string folder = Folder(phone), shot = Shot(folder);
            Assert.Equal(new[] { "1.3gpp", "2.3gpp" }, Utils.All_Audio(folder).Select(Path.GetFileName));
            // The photo was taken about 1.5 s in, so either second is accepted.
            Assert.Matches("^00 00 0[12]$", shot);
            int recorded = Utils.All_Audio(folder).Sum(Phone.Duration);

            phone.Run("click player_play_pause_button", "wait 3.5");
            // The accepted image name, "3-" plus the shot, is how the player's view shows it
            // during recording.
            Assert.Matches("Playingtimerdisplay: TextView \"00:0[23]\"", phone.Screen);
            Assert.Contains("imageView1: ImageView image 3-" + shot + ".jpg", phone.Screen);

            phone.Run("click recording_stop_button");
            Assert.Contains("-- dialog message \"Uploader votre dictée?\" [Maintenant] [Plus tard]", phone.Screen);
            string name = Path.GetFileName(folder);
            // Ordering by length puts the merged .3gpp first, since the photo's name carries the
            // extra "-HH MM SS". Only these two files may remain after the stop.
            Assert.Equal(new[] { name + ".3gpp", name + "-" + shot + ".jpg" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f.Length));
            // The merged file may differ from the sum of the segments by at most 40 ms.
            Near(recorded, Phone.Duration(Path.Combine(folder, name + ".3gpp")), 40);

            phone.Run("press Plus tard");
            Assert.Contains("0: " + name, phone.Screen);
        }

        [Fact]
        public void Recording_again_after_a_partial_playback_overwrites_the_rest_with_Ecraser()
        {
            var phone = new Phone();
            phone.Run("click dictee_photo", "type dialog Petit", "press OK", "wait 1.5", "click recording_shoot_button");
            string folder = Folder(phone), name = Path.GetFileName(folder), shot = Shot(folder);
            phone.Run("wait 3", "click recording_shoot_button", "wait 0.5", "click recording_play_pause_button", "click player_play_pause_button",
                "wait 3.5", "click player_play_pause_button", "click recording_play_pause_button", "back");
            // Recording after a partial playback asks Ecraser or Décaler. The dialog is still
            // shown after back.
            Assert.Contains("[Ecraser] [Décaler]", phone.Screen);

            phone.Run("press Ecraser");
            // After Ecraser, segment 2 is cut to about 3000 ms, measured before the new take is
            // added.
            int kept = Phone.Duration(Path.Combine(folder, "2.3gpp"));
            Near(3000, kept, 100);
            phone.Run("wait 1.5", "back");
            // Only the first photo is left in the folder once the dictation is merged.
            Assert.Equal(new[] { name + ".3gpp", name + "-" + shot + ".jpg" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f.Length));
            Assert.InRange(Phone.Duration(Path.Combine(folder, name + ".3gpp")) - kept, 1500, 2500);
        }

        [Fact]
        public void Recording_again_after_a_partial_playback_shifts_the_tail_and_its_photos_with_Decaler()
        {
            var phone = new Phone();
            phone.Run("click dictee_photo", "type dialog Durand", "press OK", "wait 3.5", "click recording_shoot_button", "wait 1",
                "click recording_play_pause_button", "click player_play_pause_button", "wait 1.5", "click player_play_pause_button");
            string folder = Folder(phone), name = Path.GetFileName(folder);
            // The last two digits of the shot are its seconds. For example, "00 00 04" gives 4.
            int before = Phone.Duration(Path.Combine(folder, "1.3gpp")), taken = int.Parse(Shot(folder)[^2..]);

            phone.Run("click recording_play_pause_button", "press Décaler", "wait 2.5", "click recording_stop_button");

            // Integer division turns milliseconds into whole seconds. For example, 2600 ms added
            // gives a shift of 2.
            int shift = (Phone.Duration(Path.Combine(folder, name + ".3gpp")) - before) / 1000;
            Assert.InRange(shift, 2, 3);
            // The "0" prefix assumes taken + shift stays a single digit. Here taken is about 3 or
            // 4 and shift is 2 or 3.
            Assert.Equal(name + "-00 00 0" + (taken + shift) + ".jpg", Path.GetFileName(Utils.All_Image(folder).Single()));
        }

        [Fact]
        public void Recording_again_after_a_playback_to_the_end_continues_at_one_tap()
        {
            var phone = new Phone();
            phone.Run("click dictee_photo", "type dialog Petit", "press OK", "wait 1.5", "click recording_play_pause_button");
            string folder = Folder(phone), name = Path.GetFileName(folder);
            int first = Phone.Duration(Path.Combine(folder, "1.3gpp"));

            // Playback runs past the 1.5 s recording, so one tap records again without the
            // Ecraser/Décaler dialog.
            phone.Run("click player_play_pause_button", "wait 3", "click recording_play_pause_button", "wait 1.5", "click recording_stop_button");
            // Only the merged file is left; the segments are gone.
            Assert.Equal(name + ".3gpp", Path.GetFileName(Utils.All_Audio(folder).Single()));
            Assert.InRange(Phone.Duration(Path.Combine(folder, name + ".3gpp")) - first, 1000, 2500);
        }

        [Fact]
        public void Back_during_a_second_playback_merges_the_photo_dictation_and_stops_its_timers()
        {
            var phone = new Phone();
            long timers = Timer.ActiveCount;
            // The final wait gives the merge after back time to finish before the folder is read.
            phone.Run("click dictee_photo", "type dialog Petit", "press OK", "wait 1.2", "click recording_play_pause_button", "click player_play_pause_button",
                "wait 2", "click recording_play_pause_button", "wait 1", "click recording_play_pause_button", "click player_play_pause_button", "wait 0.5", "back", "wait 2.5");

            string folder = Folder(phone);
            Assert.Equal(new[] { Path.GetFileName(folder) + ".3gpp" }, Directory.GetFiles(folder).Select(Path.GetFileName));
            NoTimerLeftSince(timers);
        }

        [Fact]
        public void Dictaphone_records_and_plays_back()
        {
            var phone = new Phone();
            phone.Run("click dictaphone", "type dialog Martin", "press OK", "click start", "wait 1.5", "click stop");

            string folder = Folder(phone), file = Path.Combine(folder, Path.GetFileName(folder) + ".3gpp");
            int recorded = Phone.Duration(file);
            Assert.InRange(recorded, 1500, 3500);
            // The newline makes the match fail if anything follows the type on that line, such as
            // an image name.
            Assert.Contains("start: ImageButton\n", phone.Screen);

            // Again while it plays: the new take stops the playback and replaces the file.
            phone.Run("click start", "wait 0.5", "click stop");
            Assert.Equal(new[] { file }, Directory.GetFileSystemEntries(folder));
            // The second take of 0.5 s replaced the first of about 1.5 s, rather than being added
            // to it.
            Assert.InRange(Phone.Duration(file), 400, 1400);
            phone.Run("wait 2");
            Assert.Contains("start: ImageButton\n", phone.Screen);
        }

        [Fact]
        public void Dictaphone_asks_for_the_name_until_answered_and_Annuler_goes_home()
        {
            var phone = new Phone();
            // Back leaves the name dialog showing; only Annuler leaves the screen.
            phone.Run("click dictaphone", "back");
            Assert.Contains("-- dialog \"Nom du client:\"", phone.Screen);

            phone.Run("press Annuler");
            Assert.StartsWith("== MainActivity", phone.Screen);
        }

        [Fact]
        public void Video_dictation_records_with_the_zoom_and_merges_on_stop()
        {
            var phone = new Phone();
            phone.Run("click dictee_video", "type dialog Leroy", "press OK", "click recording_play_pause_button", "seek zoom_seekbar 7", "wait 1.5");
            Assert.Contains("camera: open, zoom 7", phone.Screen);

            phone.Run("click stop_button");
            string folder = Folder(phone), video = Path.Combine(folder, Path.GetFileName(folder) + ".mp4");
            // Only the merged .mp4 is left in the folder, with its sound track ahead of its video
            // track.
            Assert.Equal(new[] { video }, Directory.GetFiles(folder));
            Assert.InRange(Phone.Duration(video), 1500, 3500);
            Assert.Equal(new[] { "soun", "vide" }, Com.Googlecode.Mp4parser.Authoring.Container.Mp4.MovieCreator.Build(video).Tracks.Select(t => t.Handler));
            Assert.Contains("Uploader votre dictée?", phone.Screen);
        }

        [Fact]
        public void Video_dictation_plays_back_records_again_at_the_end_and_stop_ends_the_playback()
        {
            var phone = new Phone();
            long timers = Timer.ActiveCount;
            phone.Run("click dictee_video", "type dialog Leroy", "press OK", "click recording_play_pause_button", "wait 1.2", "click recording_play_pause_button",
                "seek zoom_seekbar 3", "click player_play_pause_button", "wait 2.5");
            Assert.Contains("timer_playing: TextView \"00:01\"", phone.Screen);

            phone.Run("click recording_play_pause_button");
            // Recording again at the end of the playback leaves the loading overlay hidden and
            // shows the pause image.
            Assert.Contains("LoadingLayout: RelativeLayout (hidden)", phone.Screen);
            Assert.Contains("recording_play_pause_button: ImageButton image ic_pause", phone.Screen);

            phone.Run("wait 1", "click recording_play_pause_button", "click player_play_pause_button", "wait 0.5", "click stop_button");
            NoTimerLeftSince(timers);
        }

        [Fact]
        public void Player_plays_pauses_and_seeks_a_dictation_from_the_home_list()
        {
            var phone = new Phone();
            phone.Dictation("Blanc 1 2 2026 10 0 0", 5000, video: true);

            phone.Run("select dictees 0", "wait 2.5");
            Assert.StartsWith("== PlayerActivity", phone.Screen);
            // The length shows the 5000 ms given to Dictation. The current time may be 1 to 3 s
            // after the 2.5 s wait.
            Assert.Contains("txlengtime: TextView \"00:05\"", phone.Screen);
            Assert.Matches("txtime: TextView \"00:0[123]\"", phone.Screen);

            phone.Run("seek playerSeekbar 2000", "click imgPlayorPause", "wait 1.2");
            Assert.Contains("imgPlayorPause: ImageButton image play_mp3", phone.Screen);
            Assert.Contains("txtime: TextView \"00:02\"", phone.Screen);
            // Once paused, the time stays at 00:02 a second later.
            phone.Run("wait 1");
            Assert.Contains("txtime: TextView \"00:02\"", phone.Screen);
        }

        [Fact]
        public void Photo_player_shows_the_photo_taken_at_or_before_the_current_second()
        {
            var phone = new Phone();
            phone.Dictation("Gros 1 2 2026 10 0 0", 4000, false, "Gros-00 00 02.jpg");

            phone.Run("select dictees 0", "wait 1.5");
            Assert.StartsWith("== DcitaPlayerActivity", phone.Screen);
            // Before the first photo at 2 s, the player shows the hourglass image.
            Assert.Contains("imageView2: ImageView image sablier_animation_5_rond", phone.Screen);
            phone.Run("wait 2");
            Assert.Contains("imageView2: ImageView image Gros-00 00 02.jpg", phone.Screen);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Players_stop_playing_and_their_timers_while_covered_and_once_left(bool photo)
        {
            var phone = PortalTests.LoggedIn();
            phone.Dictation("Blanc 1 2 2026 10 0 0", 3000, false, photo ? new[] { "Blanc-00 00 01.jpg" } : new string[0]);
            long timers = Timer.ActiveCount;

            // The notification's screen covers the player, which must stop its timers while
            // hidden.
            phone.Run("select dictees 0", "wait 1.2", "push Bonjour", "notification");
            Assert.StartsWith("== NotificationShow", phone.Screen);
            NoTimerLeftSince(timers);

            phone.Run("back", "wait 1.2");
            Assert.Matches("txtime: TextView \"00:0[12]\"", phone.Screen);
            phone.Run("back");
            Assert.StartsWith("== MainActivity", phone.Screen);
            NoTimerLeftSince(timers);
        }

        [Fact]
        public void Sup_finds_the_photo_at_or_before_a_time()
        {
            var phone = new Phone();
            // The photos are given out of order. The indices below follow time order: 00:05 is 0,
            // 00:20 is 1 and 01:10 is 2.
            phone.Dictation("Roux 1 2 2026 10 0 0", 100, false, "Roux-00 00 05.jpg", "Roux-00 01 10.jpg", "Roux-00 00 20.jpg");
            phone.Run("select dictees 0");
            var player = (DcitaPlayerActivity)Host.Top;

            // 01:00 falls between 00:20 and 01:10, so the index is 1. 00:04 comes before any photo
            // and gives -1. The H:MM:SS form "1:00:00" gives the last photo.
            Assert.Equal(1, player.IndexOnTime("00:20"));
            Assert.Equal(1, player.IndexOnTime("01:00"));
            Assert.Equal(-1, player.IndexOnTime("00:04"));
            Assert.Equal(2, player.IndexOnTime("1:00:00"));
        }

        [Fact]
        public void Segments_list_in_number_order_with_the_tail_last()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            foreach (string name in new[] { "z.3gpp", "10.3gpp", "2.3gpp", "1.3gpp" }) File.WriteAllText(Path.Combine(folder, name), "");

            // Numbered segments sort by number, so 10 comes after 2, and a name that is not a
            // number comes last.
            Assert.Equal(new[] { "1.3gpp", "2.3gpp", "10.3gpp", "z.3gpp" }, Utils.All_Audio(folder).Select(Path.GetFileName));
        }

        [Fact]
        public void Trim_cuts_a_video_at_its_sync_samples()
        {
            string folder = Directory.CreateTempSubdirectory().FullName, video = Path.Combine(folder, "1.mp4"), cut = Path.Combine(folder, "2.mp4");
            Phone.Record(video, 2500, video: true);

            AVideoMerge.startTrim(video, cut, 1300, 1700);

            var tracks = Com.Googlecode.Mp4parser.Authoring.Container.Mp4.MovieCreator.Build(cut).Tracks;
            // The 400 ms asked for, 1300 to 1700, widens to about 1000 ms, and the cut starts on a
            // sync sample.
            Near(1000, Phone.Duration(cut), 40);
            Assert.Equal(30, tracks.Single(t => t.Handler == "vide").Samples.Count);
            Assert.Equal(1, tracks.Single(t => t.Handler == "vide").GetSyncSamples()[0]);
        }

        [Fact]
        public void Merged_file_lasts_as_long_as_its_segments()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            Phone.Record(Path.Combine(folder, "1.3gpp"), 600);
            Phone.Record(Path.Combine(folder, "2.3gpp"), 900);
            string merged = Path.Combine(folder, "all.mp4");
            // The result can't be longer than the merged segments warrant, so the old file's
            // 100000 bytes must not survive in it.
            File.WriteAllBytes(merged, new byte[100000]); // a longer file from before in its place

            Assert.True(AVideoMerge.mergeMediaFiles(true, Utils.All_Audio(folder), merged));

            Assert.Equal(Utils.All_Audio(folder).Sum(Phone.Duration), Phone.Duration(merged));
            Assert.InRange(new FileInfo(merged).Length, 1, 10000);
        }

        [Fact]
        public void DecalerZImage_shifts_the_time_in_the_names()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            foreach (string name in new[] { "z-00 00 07.jpg", "z-00 59 58.jpg" }) File.WriteAllText(Path.Combine(folder, name), "");

            new Utils(null).decalerZImage(Directory.GetFiles(folder), 5, folder + "/d");

            // 7 s plus 5 gives 00 00 12. 59 min 58 s plus 5 carries into the hour, which is
            // written unpadded as "1". The prefix becomes the last part of the path given.
            Assert.Equal(new[] { "d-00 00 12.jpg", "d-1 00 03.jpg" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
        }
    }
}
