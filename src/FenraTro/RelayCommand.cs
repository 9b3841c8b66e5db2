using System;
using Commands;

namespace FenraTro
{
    public class RelayCommand : DelegateCommand
    {
        public RelayCommand(Action execute) : base(parameter => execute())
        {
        }
    }
}
