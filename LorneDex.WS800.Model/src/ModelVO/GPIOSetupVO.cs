using System.Collections.Generic;
using LorneDex.WS800.Model.GPIO;

namespace LorneDex.WS800.Model.ModelVO
{
    /// <summary>
    /// One row of the GPIO pin grid: the pin's settings and the choices offered for them. Rows are
    /// changed in place while shown (RS232/GPIO switch, pin emulator), so every change is raised.
    /// </summary>
    public class GPIOSetupVO : ModelBase
    {
        private int _index;
        private int _slotNumber;
        private PinConfigEnum _direction;
        private SignalAssignmentEnum _signal;
        private GPIOStateEnum _gpioState;
        private bool _isRS232;
        private List<SlotVO> _slotSources;
        private List<GPIODirectionVO> _directionSources;
        private List<GPIOSignalVO> _signalSources;

        /// <summary>
        /// The pin number, counted from 1.
        /// </summary>
        public int Index
        {
            get { return _index; }
            set { Set(ref _index, value); }
        }

        /// <summary>
        /// The assigned slot, counted from 1.
        /// </summary>
        public int SlotNumber
        {
            get { return _slotNumber; }
            set { Set(ref _slotNumber, value); }
        }

        public PinConfigEnum Direction
        {
            get { return _direction; }
            set { Set(ref _direction, value); }
        }

        public SignalAssignmentEnum Signal
        {
            get { return _signal; }
            set { Set(ref _signal, value); }
        }

        public GPIOStateEnum GpioState
        {
            get { return _gpioState; }
            set { Set(ref _gpioState, value); }
        }

        public bool IsRS232
        {
            get { return _isRS232; }
            set { Set(ref _isRS232, value); }
        }

        public List<SlotVO> SlotSources
        {
            get { return _slotSources; }
            set { Set(ref _slotSources, value); }
        }

        public List<GPIODirectionVO> DirectionSources
        {
            get { return _directionSources; }
            set { Set(ref _directionSources, value); }
        }

        public List<GPIOSignalVO> SignalSources
        {
            get { return _signalSources; }
            set { Set(ref _signalSources, value); }
        }
    }
}
