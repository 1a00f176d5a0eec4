/*
 * Base view model that keeps one four-valued UI state (loading, error, ready, none) and exposes it
 * as four mutually exclusive boolean properties for binding. Callers move the state only through
 * SetLoading, SetError and SetSuccess. Each of these goes through a private setter that assigns
 * the single state field and raises change notifications for all four flags, so every bound flag
 * refreshes together. A new element starts in NONE.
 */
using Telneria.ViewModels;


namespace Telneria.Interfaces
{
    /**
     * This class represents the stated of a UI element meant to be reused whenever is needed
     */
    public abstract class StatedUiElement : BaseViewModel
    {
        public bool IsLoading
        {
            get
            {
                return _state == UiState.LOADING;
            }
            // Assigning false is ignored; only true changes the state. All four flags are notified
            // because each one's value is derived from the same field.
            private set {
                if (value)
                {
                    _state = UiState.LOADING;
                    OnPropertyChanged(nameof(IsLoading));
                    OnPropertyChanged(nameof(IsError));
                    OnPropertyChanged(nameof(IsSuccess));
                    OnPropertyChanged(nameof(IsNone));
                }
            }
        }

        public bool IsError
        {
            get
            {
                return _state == UiState.ERROR;
            }
            private set
            {
                if (value)
                {
                    _state = UiState.ERROR;
                    OnPropertyChanged(nameof(IsError));
                    OnPropertyChanged(nameof(IsLoading));
                    OnPropertyChanged(nameof(IsSuccess));
                    OnPropertyChanged(nameof(IsNone));
                }
            }
        }

        public bool IsSuccess
        {
            get
            {
                return _state == UiState.READY;
            }
            private set {
                if (value)
                {
                    _state = UiState.READY;
                    OnPropertyChanged(nameof(IsSuccess));
                    OnPropertyChanged(nameof(IsError));
                    OnPropertyChanged(nameof(IsLoading));
                    OnPropertyChanged(nameof(IsNone));
                }
            }
        }

        public bool IsNone
        {
            get
            {
                return _state == UiState.NONE;
            }
            private set
            {
                if (value)
                {
                    _state = UiState.NONE;
                    OnPropertyChanged(nameof(IsNone));
                    OnPropertyChanged(nameof(IsError));
                    OnPropertyChanged(nameof(IsLoading));
                    OnPropertyChanged(nameof(IsSuccess));
                }
            }
        }

        /// <summary>
        /// Single source for the four Is* flags; starting at NONE means a fresh element reports
        /// IsNone true and the other three false.
        /// </summary>
        private UiState _state = UiState.NONE;

        public enum UiState
        {
            LOADING,
            ERROR,
            READY,
            NONE
        }

        /// <summary>
        /// Virtual so subclasses can add work around the transition; an override that skips the
        /// base call leaves both the state and the notifications unchanged.
        /// </summary>
        public virtual void SetSuccess()
        {
            IsSuccess = true;
        }

        public virtual void SetLoading()
        {
            IsLoading = true;
        }

        public virtual void SetError()
        {
            IsError = true;
        }
    }
}
