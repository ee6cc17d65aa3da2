/*
 * Identifies by Id the transfer to relocate.
 */
using FluentValidation;
using Mirodor.Domain.Seedwork;

namespace Mirodor.Domain.Task.Commands
{
    public class TransferRelocateCommand : CommandValidator<TransferRelocateCommand>
    {
        public int Id { get; set; }

        protected override void Validation()
        {
            // NotEmpty rejects 0 as an Id.
            RuleFor(r => r.Id).NotEmpty().WithMessage("标识不允许空");
        }
    }
}
