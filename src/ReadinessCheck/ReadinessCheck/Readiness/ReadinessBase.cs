/*
 * Models one node in a tree of readiness checks. Each node holds its own state and messages, owns
 * a list of child checks, and exposes a combined state derived from itself and its children.
 * ConfigureReadiness must run first: it lets subclasses fill the child list, configures children
 * recursively and subscribes to their PropertyChanged. CheckReadiness then checks children depth
 * first, before the node's own Check, so subclass code sees finished child results. State and
 * message changes raise notifications for bound views and, through those subscriptions, make every
 * ancestor recompute its combined state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using ReadinessCheck.Annotations;
using ReadinessCheck.Constants;
using ReadinessCheck.Readiness.Events;
using ReadinessCheck.Resources;
using ReadinessCheck.Tools.Interface;

namespace ReadinessCheck.Readiness
{
    public abstract partial class ReadinessBase : PropertyChangedBase
    {
        /// <summary>
        /// Both arguments are required. A null throws before any field is set, so a constructed
        /// node always has a logger, an aggregator, an empty child list and its own message holder.
        /// </summary>
        protected ReadinessBase([NotNull]ILoggingTool loggingTool, [NotNull]IEventAggregator eventAggregator)
        {
            if (loggingTool == null) throw new ArgumentNullException("loggingTool");
            if (eventAggregator == null) throw new ArgumentNullException("eventAggregator");
			
			_eventAggregator = eventAggregator;
			_loggingTool = loggingTool;
			readinessChecks = new List<ReadinessBase>();
            readinessStateAndMessage = new ReadinessStateAndMessage();
        }

        /// <summary>
        /// Puts this node's own entry first, then adds the entries of direct children that carry an
        /// info or error message. Union drops any entry equal to one already taken, and
        /// grandchildren are never included.
        /// </summary>
        public List<ReadinessStateAndMessage> AllReadinessStatesAndMessages
        {
            get
            {
                var list = new List<ReadinessStateAndMessage>();
                list.Add(readinessStateAndMessage);
                var childEntriesWithMessages = readinessChecks.Where(rc => rc.ReadinessInfoMessage != string.Empty || rc.ReadinessErrorMessage != string.Empty)
                    .Select(readinessCheck => readinessCheck.readinessStateAndMessage)
                    .ToList();
                return list.Union(childEntriesWithMessages).ToList();
            }
        }


        public virtual ReadinessState CombinedReadinessState
        {
            get { return _combinedReadinessState; }
            private set
            {
                _combinedReadinessState = value;
                NotifyOfPropertyChange(() => CombinedReadinessState);
            }
        }
        public virtual string ReadinessErrorMessage
        {
            get
            {
                return readinessStateAndMessage.ErrorMessage;
            }
        }

        /// <summary>
        /// Setting the own state immediately recomputes the combined state. A subclass that assigns
        /// Ready inside Check can therefore read CombinedReadinessState on the next line and get a
        /// value that reflects its already-checked children.
        /// </summary>
        public virtual ReadinessState ReadinessState
        {
            get { return readinessStateAndMessage.ReadinessState; }
            protected set
            {
                readinessStateAndMessage.ReadinessState = value;
                CombinedReadinessState = CalculateReadinessState();
                NotifyOfPropertyChange(() => ReadinessState);
                NotifyOfPropertyChange(() => AllReadinessStatesAndMessages);
            }
        }

        public virtual string ReadinessInfoMessage
        {
            get
            {
                return readinessStateAndMessage.InfoMessage;
            }
        }

        public void SelectReadinessCheck()
        {
            _eventAggregator.PublishOnBackgroundThread(new ReadinessBaseSelectedEvent(this));
        }

         protected void ClearReadinessMessages()
        {
            readinessStateAndMessage.ClearMessages();
        }

        /// <summary>
        /// The priority is Checking, then Ready, then Error, then Warning, and otherwise Unchecked;
        /// Ready needs this node and every child to be Ready. Example: own Ready with one child
        /// Warning and one child Ready gives Warning. Own Unchecked with all children Ready matches
        /// no branch and gives Unchecked.
        /// </summary>
        protected ReadinessState CalculateReadinessState()
        {
            var localState = readinessStateAndMessage.ReadinessState;
            if (readinessChecks.Any(rc => rc.CombinedReadinessState == ReadinessState.Checking) || localState == ReadinessState.Checking)
            {
                return ReadinessState.Checking;
            }
            if (readinessChecks.All(rc => rc.CombinedReadinessState == ReadinessState.Ready) && localState == ReadinessState.Ready
                || (!readinessChecks.Any() && localState == ReadinessState.Ready))
                //Dealing with checks that do not have subchecks
            {
                return ReadinessState.Ready;
            }
            if (readinessChecks.Any(rc => rc.CombinedReadinessState == ReadinessState.Error) || localState == ReadinessState.Error)
            {
                return ReadinessState.Error;
            }
            if (readinessChecks.Any(rc => rc.CombinedReadinessState == ReadinessState.Warning) || localState == ReadinessState.Warning)
            {
                return ReadinessState.Warning;
            }
            return ReadinessState.Unchecked; //Only happens if a storybranch hasn't applicable sub-checks
        }

        /// <summary>
        /// Because parents subscribe to every PropertyChanged of their children, these
        /// notifications also make each parent recompute its combined state.
        /// </summary>
        protected void AddErrorMessageElement(string text, bool isUnderlined = false)
        {
            readinessStateAndMessage.AddErrorMessageElement(text, isUnderlined);
            NotifyOfPropertyChange(() => ReadinessErrorMessage);
            NotifyOfPropertyChange(() => AllReadinessStatesAndMessages);
        }

        public void SetAutomaticalMessageHeader(bool setHeader)
        {
            readinessStateAndMessage.AddHeadersAutomatically = setHeader;
        }

        protected void AddInfoMessageElement(string text, bool isUnderlined = false)
        {
            readinessStateAndMessage.AddInfoMessageElement(text, isUnderlined);
            NotifyOfPropertyChange(() => ReadinessInfoMessage);
            NotifyOfPropertyChange(() => AllReadinessStatesAndMessages);
        }

        protected virtual void Configure()
        {
            //Empty base implementation
        }

        /// <summary>
        /// A failing Configure is caught so the children already added are still configured: the
        /// node is marked Error and gets a program-error message. Subscription happens after
        /// Configure, so it covers only the children present at this point.
        /// </summary>
        public void ConfigureReadiness()
        {
            try
            {
                Configure();
            }
            catch (Exception exception)
            {
                CombinedReadinessState = ReadinessState.Error;
                AddErrorMessageElement(Localization.TP_PROGRAMM_ERROR, false);
                _loggingTool.LogError("Readinesscheck-Configuration error: " + exception.Message + "\n" + exception.StackTrace);
            }
            //configure the child readinesschecks
            readinessChecks.ForEach(rc => rc.ConfigureReadiness());
            readinessChecks.ForEach(rc => rc.PropertyChanged += UpdateReadinessState);
        }

        private void UpdateReadinessState(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //react on child-chanes
            CombinedReadinessState = CalculateReadinessState();
        }

        /// <summary>
        /// On cancellation the node is only marked Warning, and nothing below it runs. Otherwise
        /// the children are first all marked Checking so they show as pending, then checked one by
        /// one, and only after that does this node run its own Check.
        /// </summary>
        public void CheckReadiness(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                ReadinessState = ReadinessState.Warning; //For UI update
                return;
            }
            try
            {
                _loggingTool.LogInfo("Checking: " + ReadinessName + " - " + GetType().Name);
                //visualize the checking
                readinessChecks.ForEach(rc => rc.ReadinessState = ReadinessState.Checking);

                //Do your checks
                readinessChecks.ForEach(rc => rc.CheckReadiness(cancellationToken));

                //CheckImplementation
                ReadinessState = ReadinessState.Checking;
                // Forced to Checking while Check runs; the recalculation after Check replaces this
                // value.
                CombinedReadinessState = ReadinessState.Checking;
                //Call specific checks
                Check();
                //calculate checkstate
                CombinedReadinessState = CalculateReadinessState();

                // Only the node's own state decides this logging. A Ready parent with failing
                // children logs nothing here, since each child logs for itself.
                if (ReadinessState == ReadinessState.Error || ReadinessState == ReadinessState.Warning)
                {
                    _loggingTool.LogError(ReadinessErrorMessage);
                    _loggingTool.LogInfo(ReadinessInfoMessage);
                }
            }
            catch (Exception exception)
            {
                // Any exception from this node's steps forces Error and adds a program-error text,
                // which includes the check name when one is set.
                CombinedReadinessState = ReadinessState.Error;
                var text = string.IsNullOrEmpty(ReadinessName) ? Localization.TP_PROGRAMM_ERROR : Localization.TP_PROGRAMM_ERROR + " while checking " + ReadinessName;
                AddErrorMessageElement(text, false);
                _loggingTool.LogError("Readinesscheck Checking-Error: " + exception.Message + " " + Environment.NewLine + " " + exception.StackTrace);
            }
        }
    }
}
