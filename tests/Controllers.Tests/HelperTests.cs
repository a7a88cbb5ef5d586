/*
 * Checks helper routines on their own: the CPF check in PeopleController, MD5 hashing, diacritic
 * removal and the CJson writer.
 */
using System.Collections.Generic;
using Controllers;
using Controllers.DataControllers;
using Xunit;

public class HelperTests
{
    [Fact]
    public void Cpf_check_digits_accept_a_valid_number_and_refuse_the_rest_with_a_message()
    {
        PeopleController people = Front.Start().Get<PeopleController>();
        bool valid = false;

        // MessageBoxes.Closed wraps each call, and the asserts expect 0 for an accepted number and
        // 1 for each refused one.
        Assert.Equal(0, MessageBoxes.Closed(() => valid = people.Validate_CPF("52998224725", null)));
        Assert.True(valid);
        // Refused cases are a changed last check digit, ten digits, and eleven equal digits.
        foreach (string cpf in new[] { "52998224726", "5299822472", "00000000000" })
        {
            Assert.Equal(1, MessageBoxes.Closed(() => valid = people.Validate_CPF(cpf, null)));
            Assert.False(valid);
        }
        // The person's own stored number is accepted as it is.
        Assert.Equal(0, MessageBoxes.Closed(() => valid = people.Validate_CPF("123", "123")));
        Assert.True(valid);
    }

    [Fact]
    public void Md5_hash_is_lowercase_hex()
    {
        // Known MD5 of "abc", expected as 32 lower-case hex characters.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", HASH_MD5.GetMd5Hash("abc"));
    }

    [Fact]
    public void RemoveDiacritics_keeps_the_base_letters()
    {
        Assert.Equal("Sao Joao, Funcionario", "São João, Funcionário".RemoveDiacritics());
    }

    public class Row
    {
        public int id { get; set; }
        public string text { get; set; }
    }

    [Fact]
    public void CJson_writes_json_that_a_json_parser_reads_back()
    {
        var rows = new List<Row> { new Row { id = 1, text = "it's \"x\"\r\na\\b" }, new Row { id = 2 } };
        string json = new CJson().ToJsonString("rows", rows);
        // Every value is written as a JSON string, so id 1 becomes "1" and a null text becomes "".
        // Quotes, CR, LF and backslash are escaped, while the apostrophe stays as it is.
        Assert.Equal("{\"rows\":[{\"id\":\"1\",\"text\":\"it's \\\"x\\\"\\r\\na\\\\b\"},{\"id\":\"2\",\"text\":\"\"}]}", json);
        Assert.Equal(rows[0].text, (string)Newtonsoft.Json.Linq.JObject.Parse(json)["rows"][0]["text"]);
        Assert.Equal("{\"rows\":[]}", new CJson().ToJsonString("rows", new List<Row>()));
    }
}
