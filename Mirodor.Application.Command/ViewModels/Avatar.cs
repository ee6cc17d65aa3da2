/*
 * Wraps a base64 string and acts as its own JSON converter, so an avatar is read and written as a
 * bare JSON string rather than an object. The implicit conversions to and from string let Read and
 * Write pass the value straight through.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mirodor.Application.Command.ViewModels
{
    public sealed class Avatar : JsonConverter<Avatar>
    {
        public string Base64Encoding { get; set; }

        public override string ToString() => Base64Encoding;

        public override void Write(Utf8JsonWriter writer, Avatar value, JsonSerializerOptions options) => writer.WriteStringValue(value);

        public override Avatar Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options) => reader.GetString();

        public static implicit operator Avatar(string avatar) => new Avatar { Base64Encoding = avatar };

        public static implicit operator string(Avatar avatar) => avatar.Base64Encoding;
    }
}
