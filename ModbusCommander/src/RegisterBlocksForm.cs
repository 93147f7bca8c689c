/*
 * Keeps a scrolling list of RegisterBlockView rows in step with the blocks being queried, with a
 * placeholder label shown when the list is empty. internalBlocks and views are parallel lists:
 * index i of one is the view for index i of the other, and every add or remove changes both
 * together. UpdateBlocks matches definitions by Equals, and UpdateState sends a new state to the
 * matching row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ModbusCommander
{
    public partial class RegisterBlocksForm : IconForm
    {
        private List<RegisterBlockDefinition> internalBlocks = new List<RegisterBlockDefinition>();
        private List<RegisterBlockView> views = new List<RegisterBlockView>();

        public RegisterBlocksForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The first view added hides the "no items" label and shows the panel.
        /// </summary>
        private void AddView(RegisterBlockDefinition def)
        {
            internalBlocks.Add(def);

            RegisterBlockView view = new RegisterBlockView(def);

            views.Add(view);
            panel.Controls.Add(view);

            if (views.Count == 1)
            {
                noItemsLabel.Visible = false;
                panel.Visible = true;
            }
        }

        /// <summary>
        /// The definition must be in the list; IndexOf gives -1 otherwise, and RemoveAt then
        /// throws.
        /// </summary>
        private void RemoveView(RegisterBlockDefinition def)
        {
            int n = internalBlocks.IndexOf(def);

            internalBlocks.RemoveAt(n);
            RegisterBlockView view = views[n];
            views.RemoveAt(n);
            panel.Controls.Remove(view);
            view.Dispose();

            if (views.Count == 0)
            {
                noItemsLabel.Visible = true;
                panel.Visible = false;
            }
        }

        public void UpdateBlocks(RegisterBlockDefinitionCollection blocks)
        {
            foreach (RegisterBlockDefinition def in blocks)
            {
                // Compares by Equals, so a definition repeated in the collection gets only one
                // view.
                if (!internalBlocks.Contains(def))
                {
                    AddView(def);
                }
            }

            for (int i = 0; i < internalBlocks.Count; i++)
            {
                RegisterBlockDefinition oldDef = internalBlocks[i];
                bool found = false;

                foreach (RegisterBlockDefinition def in blocks)
                    if (def.Equals(oldDef))
                    {
                        found = true;
                        break;
                    }
                
                if (!found)
                {
                    RemoveView(oldDef);
                    // Removal shifts later entries down, so the scan restarts from index 0 on the
                    // next pass; the loop ends once a whole pass removes nothing.
                    i = -1;
                }
            }
        }

        /// <summary>
        /// Changes only the first row whose definition equals the state's; states for blocks not in
        /// the list are ignored.
        /// </summary>
        public void UpdateState(RegisterBlockReadState state)
        {
            for (int i = 0; i < internalBlocks.Count; i++)
            {
                if (state.Definition.Equals(internalBlocks[i]))
                {
                    views[i].State = state;
                    return;
                }
            }
        }

        /// <summary>
        /// Redraws every row from its current block and state without building new views.
        /// </summary>
        public void UpdateSettings()
        {
            foreach (RegisterBlockView view in views)
                view.UpdateView();
        }
    }
}
