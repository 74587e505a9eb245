// The Resource class (Xamarin's R) for the files under Resources/: one constant a name.
[assembly: global::Android.Runtime.ResourceDesignerAttribute("Velrenia.Resource", IsApplication = true)]

namespace Velrenia
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int blackpausebtnx100 = 0x7f020000;
            public const int blueplaybtnx100 = 0x7f020001;
            public const int cadre1 = 0x7f020002;
            public const int ic_camera = 0x7f020003;
            public const int ic_launcher = 0x7f020004;
            public const int ic_microphone = 0x7f020005;
            public const int ic_pause = 0x7f020006;
            public const int ic_play = 0x7f020007;
            public const int ic_play_dark = 0x7f020008;
            public const int ic_record = 0x7f020009;
            public const int icone = 0x7f02000a;
            public const int pause_mp3 = 0x7f02000b;
            public const int pausebutton6 = 0x7f02000c;
            public const int play_mp3 = 0x7f02000d;
            public const int playbutton4 = 0x7f02000e;
            public const int recordbutton7 = 0x7f02000f;
            public const int redrecbtnx100 = 0x7f020010;
            public const int sablier_animation_5_rond = 0x7f020011;
            public const int titlelogo = 0x7f020012;
            public const int velrenia_topbar = 0x7f020013;
        }

        public partial class Id
        {
            public const int annuler = 0x7f070000;
            public const int btn_play_pause = 0x7f070001;
            public const int btn_record_pause = 0x7f070002;
            public const int btn_shoot = 0x7f070003;
            public const int btn_stop = 0x7f070004;
            public const int buttoncon = 0x7f070005;
            public const int client = 0x7f070006;
            public const int compteur_recording = 0x7f070007;
            public const int connexion = 0x7f070008;
            public const int delais_spinner = 0x7f070009;
            public const int dictaphone = 0x7f07000a;
            public const int dictee_photo = 0x7f07000b;
            public const int dictee_video = 0x7f07000c;
            public const int dictees = 0x7f07000d;
            public const int duree = 0x7f07000e;
            public const int fragment_container = 0x7f07000f;
            public const int grid_view = 0x7f070010;
            public const int identifiant = 0x7f070011;
            public const int imageuploader_imageView_image = 0x7f070012;
            public const int imageView1 = 0x7f070013;
            public const int imageView2 = 0x7f070014;
            public const int imgPlayorPause = 0x7f070015;
            public const int layout_compteur = 0x7f070016;
            public const int layout_seekbar = 0x7f070017;
            public const int layoutcompteur = 0x7f070018;
            public const int linearLayout2 = 0x7f070019;
            public const int LoadingLayout = 0x7f07001a;
            public const int loadingLayout = 0x7f07001b;
            public const int loadingPanel_image = 0x7f07001c;
            public const int message = 0x7f07001d;
            public const int micMonitor = 0x7f07001e;
            public const int midcontainer = 0x7f07001f;
            public const int model_spinner = 0x7f070020;
            public const int monitorAmp = 0x7f070021;
            public const int myProgressBar = 0x7f070022;
            public const int nombre = 0x7f070023;
            public const int parametres = 0x7f070024;
            public const int password = 0x7f070025;
            public const int player_button_play_pause_Image = 0x7f070026;
            public const int player_play_pause_button = 0x7f070027;
            public const int playerSeekbar = 0x7f070028;
            public const int Playingtimerdisplay = 0x7f070029;
            public const int playpausebutton = 0x7f07002a;
            public const int progressBar1 = 0x7f07002b;
            public const int recording_button_play_pause_Image = 0x7f07002c;
            public const int recording_play_pause_button = 0x7f07002d;
            public const int recording_shoot_button = 0x7f07002e;
            public const int recording_stop_button = 0x7f07002f;
            public const int recordingplaypaousbutton = 0x7f070030;
            public const int Recordingtimerdisplay = 0x7f070031;
            public const int rlcompteur = 0x7f070032;
            public const int seekBar1 = 0x7f070033;
            public const int start = 0x7f070034;
            public const int stop = 0x7f070035;
            public const int stop_button = 0x7f070036;
            public const int stopButton = 0x7f070037;
            public const int stoprecording = 0x7f070038;
            public const int timer_length = 0x7f070039;
            public const int timer_playing = 0x7f07003a;
            public const int timer_recorder = 0x7f07003b;
            public const int timer_recording = 0x7f07003c;
            public const int Timerlength = 0x7f07003d;
            public const int toolbar = 0x7f07003e;
            public const int toolbar1 = 0x7f07003f;
            public const int txlengtime = 0x7f070040;
            public const int txtime = 0x7f070041;
            public const int txtimer_recording = 0x7f070042;
            public const int txtimerlength = 0x7f070043;
            public const int txtimerplaying = 0x7f070044;
            public const int txttimer = 0x7f070045;
            public const int txttimer_length = 0x7f070046;
            public const int txttimerlength = 0x7f070047;
            public const int txttimerplaying = 0x7f070048;
            public const int upload = 0x7f070049;
            public const int video = 0x7f07004a;
            public const int videoPlayer = 0x7f07004b;
            public const int VideoProgressBar = 0x7f07004c;
            public const int videoProgressBar = 0x7f07004d;
            public const int videoView = 0x7f07004e;
            public const int zoom_seek_bar = 0x7f07004f;
            public const int zoom_seekbar = 0x7f070050;
        }

        public partial class Layout
        {
            public const int activity_image1 = 0x7f030000;
            public const int activity_Notification = 0x7f030001;
            public const int activity_parametre = 0x7f030002;
            public const int Connexion = 0x7f030003;
            public const int dcita_player = 0x7f030004;
            public const int Dictaphone = 0x7f030005;
            public const int Dictaphoto = 0x7f030006;
            public const int enregistrement = 0x7f030007;
            public const int Main = 0x7f030008;
            public const int Main_video = 0x7f030009;
            public const int record = 0x7f03000a;
            public const int Take_Photo_Layout = 0x7f03000b;
            public const int UploadLayout = 0x7f03000c;
            public const int video_player = 0x7f03000d;
        }

        public partial class String
        {
            public const int choix_existant = 0x7f050000;
            public const int trimOptions = 0x7f050001;
        }

        public partial class Style
        {
            public const int ThemeOverlay_AppCompat_Dialog_Alert = 0x7f060000;
        }

        public partial class Xml
        {
            public const int MainPreferences = 0x7f040000;
        }
    }
}
