/*
 * Saves a red 200×150 bitmap as a person's photo and stores the returned file name on the person.
 * It then reads the photo back through a fresh controller as a 96×96 image.
 */
using System.Drawing;
using Controllers;
using Xunit;

public class PhotoTests
{
    [Fact]
    public void A_photo_is_saved_for_a_person_and_read_back_at_96_by_96()
    {
        Db.Open();
        PeopleController people = Front.Start().Get<PeopleController>();
        people.AddData("Photo");
        decimal id = people.SelectedData.CO_SEQ_PESSOA;
        string name;
        using (var image = new Bitmap(200, 150))
        {
            using (Graphics g = Graphics.FromImage(image))
                g.Clear(Color.Red);
            name = people.SaveImage(image);
        }
        Assert.EndsWith(id + ".jpg", name);
        people.UpdateImage(name);

        Bitmap back = Front.Start().Get<PeopleController>().GetImage(id);
        Assert.Equal(new Size(96, 96), back.Size);
        Color middle = back.GetPixel(48, 48);
        // The centre is checked against thresholds, not exact red, because the saved file is a
        // JPEG.
        Assert.True(middle.R > 200 && middle.G < 60 && middle.B < 60, middle.ToString());
        Assert.Null(people.GetImage("missing" + name));

        // With the service stopped, nothing is saved and nothing comes back.
        Assert.Equal("null null", Elsewhere.Run(":8091/", ":1/", e => e.Photo(name)));
    }
}
