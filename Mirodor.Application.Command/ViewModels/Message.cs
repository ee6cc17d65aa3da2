/*
 * Input for SendMessageCommand, carrying a subject, the content and an int Source.
 */
namespace Mirodor.Application.Command.ViewModels
{
    public sealed class Message
    {
        public int Id { get; set; }

        public string Subject { get; set; }

        public string Content { get; set; }

        public int Source { get; set; }

        /// <summary>
        /// 推送给用户的标志
        /// </summary>
        public bool Flag { get; set; }
    }
}
