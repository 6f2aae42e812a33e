/*
 * Builds small image, sound and video files on disk, then drives the media picker and media
 * library by typed actions: importing, assigning categories, renaming and deleting. Results are
 * checked in four places: on the screen, in the database through DbMedias, in the files root the
 * FTP server writes, and in the local copy under the persistent data folder. Each test picks the
 * size, dimensions and length of its video files so that the import either accepts or refuses
 * them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using DataSql;
using UnityEngine;
using Xunit;

/// <summary>
/// J20 the media picker with import, J21 the media library with categories: from the start's
/// scene, by typed actions, on files made here.
/// </summary>
[Collection("Engine")]
public class MediaJobsTests
{
    /// <summary>
    /// Created once per test process and shared by all tests here; a file of the same name is
    /// overwritten.
    /// </summary>
    private static readonly string Dir = Directory.CreateDirectory(Path.Combine(Settings.State, "import")).FullName;

    #region Files to import
    private static string Png(string name, int width, int height)
    {
        string path = Path.Combine(Dir, name);
        // A new blank texture encoded as PNG; only its width and height matter to the tests.
        File.WriteAllBytes(path, new Texture2D(width, height).EncodeToPNG());
        return path;
    }

    /// <summary>
    /// MPEG-1 layer III frames (128 kbit/s, 44.1 kHz) of silence.
    /// </summary>
    private static string Mp3(string name)
    {
        byte[] frame = new byte[417];
        new byte[] { 0xFF, 0xFB, 0x90, 0x64 }.CopyTo(frame, 0);
        string path = Path.Combine(Dir, name);
        // Forty copies of the 417-byte frame, 16,680 bytes in all; only the first four bytes of
        // each frame are set and the rest stay zero.
        File.WriteAllBytes(path, Enumerable.Repeat(frame, 40).SelectMany(f => f).ToArray());
        return path;
    }

    private static byte[] Word(long value)
    {
        // Big-endian, high byte first, so 1008 is written as 00 00 03 F0.
        return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
    }

    private static byte[] Box(string type, params byte[][] parts)
    {
        byte[] body = parts.SelectMany(p => p).ToArray();
        // An ISO base media box: a four-byte size that counts its own eight header bytes, then the
        // four-letter type, then the parts in order. So Box("mdat", new byte[1000]) is 1008 bytes
        // long.
        return Word(8 + body.Length).Concat(Encoding.ASCII.GetBytes(type)).Concat(body).ToArray();
    }

    /// <summary>
    /// An MP4 with one video track of that size and length, and `padding` bytes of media data.
    /// </summary>
    private static string Mp4(string name, int width, int height, int seconds, int padding)
    {
        // Twelve zero bytes of version, flags and times come first, then a timescale of 1000 units
        // per second and the duration in those units, so 2 seconds is written as 2000.
        byte[] mvhd = Box("mvhd", new byte[12], Word(1000), Word(seconds * 1000), new byte[80]);
        // Width and height follow 76 bytes of other track fields and are stored as 16.16 fixed
        // point, so 640 is written as 640 << 16 = 41,943,040.
        byte[] tkhd = Box("tkhd", new byte[76], Word(width << 16), Word(height << 16));
        // The handler type vide marks the track as video.
        byte[] hdlr = Box("hdlr", new byte[8], Encoding.ASCII.GetBytes("vide"), new byte[12]);
        byte[] moov = Box("moov", mvhd, Box("trak", tkhd, Box("mdia", hdlr)));
        string path = Path.Combine(Dir, name);
        // The ftyp box is 16 bytes and the mdat box is 8 plus padding, so the padding sets the
        // file size: a padding of 1,500,000 makes a file of about 1.5 MB.
        File.WriteAllBytes(path, Box("ftyp", Encoding.ASCII.GetBytes("isom"), new byte[4]).Concat(moov).Concat(Box("mdat", new byte[padding])).ToArray());
        return path;
    }
    #endregion

    /// <summary>
    /// The media rows of the user's library and of the default one, as the database holds them.
    /// </summary>
    private static List<Media> DbMedias()
    {
        List<Media> medias = null;
        // A null list becomes an empty one, so the wait ends and callers can query the result
        // either way.
        DbManager.GetMedias(DataManager.Get.CurrentUser.Library.Id, (list, error) => medias = list ?? new List<Media>());
        Assert.True(UserActions.Until(() => medias != null));
        return medias;
    }

    private static string UserFile(string url)
    {
        // Where the FTP server stores a file of the user's library.
        return Path.Combine(EditorHarness.FilesRoot, DataManager.Get.CurrentUser.Library.Path, url);
    }

    /// <summary>
    /// Does the typed action, then lets the editor run a moment, as the start does.
    /// </summary>
    private static void Do(string line)
    {
        EditorHarness.Do(line);
        UserActions.Wait(0.2f);
    }

    private static void Import(string path)
    {
        Do("click ImportBtn");
        // Waits for the data refresh to finish before choosing the file in the dialog.
        Assert.True(UserActions.Until(() => DataManager.Get.IsRefreshCompleted()));
        Do("files " + path);
    }

    /// <summary>
    /// Signs in, makes a project on the first default background and opens its space.
    /// </summary>
    private static void OpenSpaceEditor()
    {
        EditorHarness.SignIn();
        EditorHarness.WaitFor("[NewProject]");
        Do("click ImageBtn");
        Do("click MediaItemHotspot(Clone)#1");
        Do("click ValidateImageBtn");
        Do("type Name Visite");
        Do("click SaveBtn");
        EditorHarness.WaitFor("[UINodeTree(Clone)]");
        Do("click UpdateBtn");
        EditorHarness.WaitFor("[SpacePanel]");
    }

    [Fact]
    public void PickerImportsAnImageFiltersByCategoryAndHandsTheChosenOneBack()
    {
        EditorHarness.Start();
        EditorHarness.SignIn();
        EditorHarness.WaitFor("[NewProject]");
        Do("click ImageBtn");
        Assert.Contains("ValidateImageBtn: button (off)", EditorHarness.WaitFor("[MediaPicker]"));

        // A file the FTP server refuses is not recorded.
        string password = UploadManager.Get.FTPPassword;
        // A wrong FTP password makes the upload fail; the real one is put back afterwards so the
        // later imports in this test succeed.
        UploadManager.Get.FTPPassword = "wrong";
        Import(Png("perdue.png", 64, 32));
        EditorHarness.WaitFor("Msg: \"Erreur lors de l'enregistrement du média\"");
        // Closes the message before going on.
        Do("click Info/Btn");
        Assert.DoesNotContain(DbMedias(), m => m.Name == "perdue");
        UploadManager.Get.FTPPassword = password;

        Import(Png("vue.png", 5000, 1000));
        // Wider than 4096, the image is scaled to that width with its ratio kept: 1000 × 4096 /
        // 5000 = 819.2, shown as 819.
        EditorHarness.WaitFor("button \"vue\" image 4096x819");
        Media media = DataManager.Get.Medias.Values.Single(m => m.Name == "vue");
        byte[] sent = File.ReadAllBytes(UserFile(media.Url));
        // The same bytes must be in the files root, in the local copy and at the user server's
        // address over HTTP.
        Assert.Equal(sent, File.ReadAllBytes(Path.Combine(Application.persistentDataPath, media.Url)));
        Assert.Equal(sent, new HttpClient().GetByteArrayAsync(MainManager.Get.URLUserServer + "/" + media.Url).Result);
        // The test expects this wide image to be recorded with the IMAGE360 type.
        Assert.Contains(DbMedias(), m => m.Url == media.Url && m.IdMediaType == DataManager.Get.GetIdMediaType(eMediaType.IMAGE360));

        Category garden = new Category("Jardin", 0);
        // WhenIdle hands the save to the data manager; the next line waits for the new category to
        // appear in the user's list.
        EditorHarness.WhenIdle(() => DataManager.Get.SaveNewCategory(garden));
        Assert.True(UserActions.Until(() => DataManager.Get.CurrentUser.Categories.Contains(garden)));
        media.IdCategory = garden.Id;
        EditorHarness.WhenIdle(() => DataManager.Get.UpdateMedias(new List<Media> { media }));
        // Polled until the database row carries the category id.
        Assert.True(UserActions.Until(() => DbMedias().Single(m => m.Id == media.Id).IdCategory == garden.Id));

        Do("click CancelBtn");
        Do("click ImageBtn");
        // ShowBtn shows only the category's media, so the default BGBlack drops out; NoCategoryBtn
        // then shows only media with no category, so vue drops out.
        Do("click ShowBtn");
        string screen = EditorHarness.Show();
        Assert.Contains("MediaItemHotspot(Clone): button \"vue\"", screen);
        Assert.DoesNotContain("button \"BGBlack\"", screen);
        Do("click NoCategoryBtn");
        Assert.DoesNotContain("button \"vue\"", EditorHarness.Show());

        Do("click AllFilesBtn");
        // With all files shown, the test expects vue as the third row.
        Do("click MediaItemHotspot(Clone)#3");
        Do("click ValidateImageBtn");
        Assert.Contains("NameMedia: \"vue\"", EditorHarness.WaitFor("[NewProject]"));
        // Validating closes the picker and hands vue back to the new-project form.
        Assert.Null(Widgets.Find("MediaPicker"));
    }

    [Fact]
    public void VideosPastTheLimitsAreRefusedAndSoundAndVideoBecomeHotspots()
    {
        EditorHarness.Start();
        OpenSpaceEditor();
        Do("click AddAssetBtn");
        Do("click VideoBtn");
        Assert.Contains("ValidateVideoBtn: button (off)", EditorHarness.WaitFor("[MediaPicker]"));

        // The first video has about 1.5 MB of media data at a small size, the second is small but
        // 4096x2048; the test expects both to be refused as too big.
        Import(Mp4("lourde.mp4", 640, 320, 1, 1500000));
        EditorHarness.WaitFor("Msg: \"La vidéo « lourde » est trop grande, elle ne sera pas importée\"");
        Do("click Info/Btn");
        Import(Mp4("large.mp4", 4096, 2048, 2, 1000));
        EditorHarness.WaitFor("Msg: \"La vidéo « large » est trop grande, elle ne sera pas importée\"");
        Do("click Info/Btn");
        // A file that cannot be read as a video is refused too, not waited on.
        File.WriteAllText(Path.Combine(Dir, "illisible.mp4"), "pas une vidéo");
        Import(Path.Combine(Dir, "illisible.mp4"));
        EditorHarness.WaitFor("Msg: \"La vidéo « illisible » est trop grande, elle ne sera pas importée\"");
        Do("click Info/Btn");
        // Neither refused video reaches the database, and no file is left in the user's library
        // folder.
        Assert.DoesNotContain(DbMedias(), m => m.Name == "lourde" || m.Name == "large");
        Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(UserFile("x"))));

        Import(Mp4("visite.mp4", 640, 320, 2, 1000));
        // The picker row shows a 640x320 picture taken from the video.
        EditorHarness.WaitFor("MediaItemHotspot(Clone): button \"visite\" image 640x320");
        Do("click MediaItemHotspot(Clone)");
        Do("click ValidateVideoBtn");
        EditorHarness.WaitFor("\"visite\" media visite");

        Do("click AddAssetBtn");
        Do("click AudioBtn");
        Import(Mp3("vent.mp3"));
        // A sound gets the audio icon as its picture instead of an image of its own.
        EditorHarness.WaitFor("MediaItemHotspot(Clone): button \"vent\" image AudioIcon");
        Do("click MediaItemHotspot(Clone)");
        Do("click ValidateAudioBtn");
        EditorHarness.WaitFor("media vent at");
        Assert.True(File.Exists(UserFile(DataManager.Get.Medias.Values.Single(m => m.Name == "vent").Url)));
    }

    /// <summary>
    /// Files damaged on the server: the picker rows of the readable video and of the damaged image
    /// still get their picture, though the damaged video, listed first and kept here since the
    /// last start, fails to load at the same time.
    /// </summary>
    [Fact]
    public void PickerRowsGetTheirPictureBesideDamagedFiles()
    {
        EditorHarness.Start();
        EditorHarness.SignIn();
        EditorHarness.WaitFor("[NewProject]");
        // Three rows are seeded straight into the library: a video file that is not a video, a
        // readable video, and an image file that is not an image.
        File.WriteAllText(UserFile("abime.mp4"), "pas une vidéo");
        SpaceJobsTests.SeedMedia("abime", "abime.mp4", eMediaType.VIDEO);
        File.Copy(Mp4("visite.mp4", 640, 320, 2, 1000), UserFile("visite.mp4"));
        SpaceJobsTests.SeedMedia("visite", "visite.mp4", eMediaType.VIDEO);
        File.WriteAllText(UserFile("abime.png"), "pas une image");
        SpaceJobsTests.SeedMedia("abime", "abime.png", eMediaType.IMAGE);
        Do("click MediasBtn");
        Do("click VideosBtn");
        // Hovering the rows makes the editor fetch the videos; the wait ends once neither one
        // reports -1 from FileExist.
        Do("hover MediaItem(Clone)#1");
        Do("hover MediaItem(Clone)#2");
        Assert.True(UserActions.Until(() => DownloadManager.Get.FileExist("abime", "abime.mp4") != -1 && DownloadManager.Get.FileExist("visite", "visite.mp4") != -1));

        // The restart keeps the downloaded copies, so the damaged video fails to load beside the
        // others when the picker opens.
        EditorHarness.Restart();
        OpenSpaceEditor();
        Do("click AddAssetBtn");
        Do("click VideoBtn");
        EditorHarness.WaitFor("MediaItemHotspot(Clone)#2: button \"visite\" image 640x320");
        Do("click CancelBtn");
        Do("click ImageBtn");
        // The damaged image still gets a picture, which the test expects to be 8x8.
        EditorHarness.WaitFor("MediaItemHotspot(Clone)#1: button \"abime\" image 8x8");
    }

    [Fact]
    public void LibraryShowsTabsPreviewsEditsCategorisesAndDeletes()
    {
        EditorHarness.Start();
        EditorHarness.SignIn();
        EditorHarness.WaitFor("[NewProject]");
        Do("click ImageBtn");
        Import(Png("pano.png", 64, 32));
        EditorHarness.WaitFor("button \"pano\"");
        Do("click CancelBtn");
        Media media = DataManager.Get.Medias.Values.Single(m => m.Name == "pano");

        Do("click MediasBtn");
        Assert.Contains("Name#5: \"pano\"", EditorHarness.WaitFor("[MediasPanel]"));
        Do("click VideosBtn");
        Assert.DoesNotContain("\"pano\"", EditorHarness.Show());
        Do("click ImagesBtn");
        Do("hover MediaItem(Clone)#5");
        // Hovering shows the preview at the image's own 64x32 size.
        EditorHarness.WaitFor("Preview#2: image 64x32");
        // The background refresh rebuilds the rows: the preview stays until the pointer leaves.
        SyncJobsTests.WaitForRefresh();
        EditorHarness.WaitFor("Preview#2: image 64x32");
        Do("leave MediaItem(Clone)#5");
        Assert.DoesNotContain("image 64x32", EditorHarness.Show());

        Do("click AddCategoryBtn");
        Do("type CategoryPanel/Name Jardin");
        Do("click CategoryPanel/SaveBtn");
        EditorHarness.WaitFor("ShowBtn: button \"Jardin\"");
        // Ticking the row and pressing AddBtn puts the media into the only category.
        Do("tick MediaItem(Clone)#5/CheckBox on");
        Do("click AddBtn");
        int garden = DataManager.Get.CurrentUser.Categories.Single().Id;
        Assert.True(UserActions.Until(() => DbMedias().Single(m => m.Id == media.Id).IdCategory == garden));
        Do("click ShowBtn");
        Assert.DoesNotContain("BGBlack", EditorHarness.Show());

        Do("click CategoryItem(Clone)/UpdateBtn");
        Do("type CategoryPanel/Name Patio");
        Do("click CategoryPanel/SaveBtn");
        // After the rename, the category button shows Patio and is turned off.
        EditorHarness.WaitFor("ShowBtn: button (off) \"Patio\"");
        Do("click MediaItem(Clone)/UpdateBtn");
        Do("type MediaName Panorama");
        Do("click MediaSaveBtn");
        EditorHarness.WaitFor("Name: \"Panorama\"");
        Assert.Equal("Panorama", DbMedias().Single(m => m.Id == media.Id).Name);

        Do("click CategoryItem(Clone)/DeleteBtn");
        EditorHarness.WaitFor("Msg: \"Voulez-vous vraiment supprimer la catégorie « Patio » ?\"");
        Do("click YesBtn");
        // With the category gone, the list shows every media again, with Spot as the seventh row.
        EditorHarness.WaitFor("Name#7: \"Spot\"");
        Assert.Empty(DataManager.Get.CurrentUser.Categories);
        // Deleting the category keeps its media and sets their category to 0.
        Assert.Equal(0, DbMedias().Single(m => m.Id == media.Id).IdCategory);

        Do("click MediaItem(Clone)#5/DeleteBtn");
        EditorHarness.WaitFor("Msg: \"Voulez-vous vraiment supprimer le média « Panorama » ?\"");
        Do("click YesBtn");
        // The rows after the deleted one move up, so Prev is now the fifth.
        EditorHarness.WaitFor("Name#5: \"Prev\"");
        Assert.DoesNotContain(DbMedias(), m => m.Id == media.Id);
        // Polled, since the server copy disappears only after the delete has run; the local copy
        // is checked once it has.
        Assert.True(UserActions.Until(() => !File.Exists(UserFile(media.Url))));
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, media.Url)));
    }

    [Fact]
    public void RefusedConfirmKeepsADefaultFileStaysOnTheServerAndAnEmptyCategoryGoesAtOnce()
    {
        EditorHarness.Start();
        EditorHarness.SignIn();
        EditorHarness.WaitFor("[NewProject]");
        Do("click MediasBtn");
        EditorHarness.WaitFor("Name#3: \"Info\"");

        Do("click MediaItem(Clone)#3/DeleteBtn");
        // Refusing the confirmation keeps the media row.
        Do("click NoBtn");
        Assert.Contains(DbMedias(), m => m.Url == "Info.png");
        Do("click MediaItem(Clone)#3/DeleteBtn");
        Do("click YesBtn");
        EditorHarness.WaitFor("Name#3: \"Next\"");
        Assert.DoesNotContain(DbMedias(), m => m.Url == "Info.png");
        // Deleting a default media removes only its database row; the file stays in the Default
        // folder on the server.
        Assert.True(File.Exists(Path.Combine(EditorHarness.FilesRoot, "Default", "Info.png")));

        Do("click AddCategoryBtn");
        Do("type CategoryPanel/Name Vide");
        Do("click CategoryPanel/SaveBtn");
        EditorHarness.WaitFor("ShowBtn: button \"Vide\"");
        Do("click CategoryItem(Clone)/DeleteBtn");
        Do("click YesBtn");
        // The empty category's row disappears, and the user's category list ends up empty.
        Assert.True(UserActions.Until(() => Widgets.Find("CategoryItem(Clone)") == null));
        Assert.Empty(DataManager.Get.CurrentUser.Categories);
    }
}
