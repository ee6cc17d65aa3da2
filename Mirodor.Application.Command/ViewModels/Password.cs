/*
 * Acts as its own JSON converter, as Avatar does, so in JSON a password is one string that lands
 * in Current. Id and Replacement are not carried by Read or Write, so they are filled only when
 * Password is bound as an ordinary object.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mirodor.Application.Command.ViewModels
{
    public sealed class Password : JsonConverter<Password>
    {
        public int Id { get; set; }

        public string Current { get; set; }

        public string Replacement { get; set; }

        public override string ToString() => Current;

        /// <summary>
        /// Writes only Current, through the implicit conversion to string.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, Password value, JsonSerializerOptions options) => writer.WriteStringValue(value);

        public override Password Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options) => reader.GetString();

        public static implicit operator Password(string password) => new Password { Current = password };

        public static implicit operator string(Password password) => password.Current;
    }
}
