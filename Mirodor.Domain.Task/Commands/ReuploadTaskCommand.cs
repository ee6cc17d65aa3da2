/*
 * Identifies a task to upload again, along with a flag and a message.
 */
using FluentValidation;
using Mirodor.Domain.Seedwork;

namespace Mirodor.Domain.Task.Commands
{
    public class ReuploadTaskCommand : CommandValidator<ReuploadTaskCommand>
    {
        public int Id { get; set; }
        public int ManualFlg { get; set; }
        public string Message { get; set; }

        protected override void Validation()
        {
            // NotEmpty rejects 0 as an Id.
            RuleFor(r => r.Id).NotEmpty().WithMessage("标识不允许空");
        }
    }
}
